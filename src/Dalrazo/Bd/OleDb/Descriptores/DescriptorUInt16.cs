/*
 * Supplies plain and nullable UInt16 descriptors for generated OleDb code. Both hand parameter
 * setup to DescriptorTipoNumerico with DbType.UInt16 and write literals unquoted. Reads use
 * Convert.ToUInt16, and writes use ValorBoxing or DescriptorNulable<UInt16>.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorUInt16 : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(UInt16); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // The generated Convert.ToUInt16 call throws OverflowException for values outside 0 to
            // 65535, such as -1 or 70000.
            return Expresion.Llamada("ToUInt16", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only supplies the
            // DbType.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt16);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorUInt16Nulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(UInt16); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToUInt16 is fetched by its object overload, because a lookup by name alone
            // would be ambiguous among its overloads.
            return DescriptorNulable<UInt16>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToUInt16", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<UInt16>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt16);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
