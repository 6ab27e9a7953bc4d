/*
 * Supplies plain and nullable DateTime descriptors for generated OleDb code. Each types the
 * parameter as DbType.DateTime and builds the expressions that convert values between the database
 * and .NET. Only the conversion methods differ: the nullable one hands them to
 * DescriptorNulable<DateTime> along with Convert.ToDateTime(object).
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using Dalrazo.Bd.Sentencias.Constructores;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorDateTime : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(DateTime); } }

        /// <summary>
        /// Literals go inside a SQL to_date call, so the text placed in {0} must be day/month/year
        /// followed by a 24-hour time with hours, minutes and seconds.
        /// </summary>
        public String FormatoLiteral { get { return "to_date('{0}', 'dd/mm/yyyy hh24:mi:ss')"; } }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)DbType.DateTime));
        }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            return Expresion.Llamada("ToDateTime", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }
    }

    class DescriptorDateTimeNulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(DateTime); } }

        public string FormatoLiteral { get { return "to_date('{0}', 'dd/mm/yyyy hh24:mi:ss')"; } }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)DbType.DateTime));
        }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // The object overload is named explicitly, since a name-only GetMethod for ToDateTime
            // would be ambiguous.
            return DescriptorNulable<DateTime>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToDateTime", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<DateTime>.ConvertirBd(p_valor);
        }
    }
}
