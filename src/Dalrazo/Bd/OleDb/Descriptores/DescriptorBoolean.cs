/*
 * Supplies two descriptors for bool, one for plain members and one for nullable members, for
 * generated OleDb code. Both type the parameter as DbType.Boolean and write literals unquoted
 * through "{0}". They differ only in the expressions that convert values in each direction.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorBoolean : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(bool); } }

        public String FormatoLiteral { get { return "{0}"; } }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // The enum goes in as its integer value because Expresion.Entero takes an int.
            return Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)DbType.Boolean));
        }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToBoolean turns any nonzero number into true, so a column holding 1 or -1
            // reads as true and 0 reads as false.
            return Expresion.Llamada("ToBoolean", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }
    }

    class DescriptorBooleanNulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(bool); } }

        public String FormatoLiteral { get { return "{0}"; } }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)DbType.Boolean));
        }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // GetMethod asks for the overload that takes object, because a lookup by name alone
            // among Convert.ToBoolean's many overloads would be ambiguous.
            return DescriptorNulable<bool>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToBoolean", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<bool>.ConvertirBd(p_valor);
        }
    }
}
