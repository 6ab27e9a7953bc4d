/*
 * Supplies plain and nullable decimal descriptors for generated OleDb code. Parameter setup goes
 * to DescriptorTipoNumerico together with a DbType, and reads use Convert.ToDecimal. Writes wrap
 * the value in ValorBoxing, or in DescriptorNulable<Decimal> for the nullable form.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorDecimal : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Decimal); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToDecimal throws OverflowException for a double outside decimal's range,
            // such as 1E30.
            return Expresion.Llamada("ToDecimal", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only chooses the
            // DbType passed along with the parameter and decorable.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorDecimalNulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Decimal); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToDecimal is looked up by its object overload, because a lookup by name
            // alone would be ambiguous among its overloads.
            return DescriptorNulable<Decimal>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToDecimal", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<Decimal>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Decimal);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
