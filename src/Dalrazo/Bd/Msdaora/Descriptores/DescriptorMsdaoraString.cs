/*
 * Tells generated data-access code how a String maps to an MSDAORA parameter.
 * InicializacionParametroBd builds the statements that type the parameter, and the two conversion
 * methods wrap values in ValorBdAString or ValorStringABd expressions. Literals are written in
 * single quotes.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using Dalrazo.Bd.Sentencias.Constructores;

namespace Dalrazo.Bd.Msdaora.Descriptores
{
    class DescriptorMsdaoraString : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(String); } }

        public String FormatoLiteral { get { return "'{0}'"; } }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // DbType.Object is passed as its integer value because Expresion.Entero takes an int.
            var sentencia = Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)DbType.Object));

            var sizeAttribute = p_decorable.ObtenerAtributo<SizeAttribute>();

            if (sizeAttribute != null)
            {
                // Size is declared on IDbDataParameter, not on IDataParameter, so it is resolved
                // there. With no SizeAttribute, only DbType is set.
                sentencia = sentencia.Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "Size", typeof(IDbDataParameter)), Expresion.Entero(sizeAttribute.StringLength)));
            }

            return sentencia;
        }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            return new ValorBdAString(p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorStringABd(p_valor);
        }
    }
}
