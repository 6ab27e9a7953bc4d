/*
 * Supplies plain and nullable UInt32 descriptors for generated OleDb code. Both hand parameter
 * setup to DescriptorTipoNumerico with DbType.UInt32 and write literals unquoted. Reads use
 * Convert.ToUInt32, and writes use ValorBoxing or DescriptorNulable<UInt32>.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorUInt32 : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(UInt32); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // The generated Convert.ToUInt32 call throws OverflowException for values outside the
            // UInt32 range, such as -1 or 5000000000.
            return Expresion.Llamada("ToUInt32", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only supplies the
            // DbType.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt32);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorUInt32Nulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(UInt32); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToUInt32 is fetched by its object overload, because a lookup by name alone
            // would be ambiguous among its overloads.
            return DescriptorNulable<UInt32>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToUInt32", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<UInt32>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.UInt32);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
