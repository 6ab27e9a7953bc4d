/*
 * Supplies plain and nullable Int64 descriptors for generated OleDb code. Both hand parameter
 * setup to DescriptorTipoNumerico with DbType.Int64 and write literals unquoted. Reads use
 * Convert.ToInt64, and writes use ValorBoxing or DescriptorNulable<Int64>.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorInt64 : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Int64); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // The generated Convert.ToInt64 call throws OverflowException when the stored number
            // lies outside the Int64 range, for example a decimal of 1E20.
            return Expresion.Llamada("ToInt64", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only supplies the
            // DbType.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int64);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorInt64Nulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Int64); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToInt64 is fetched by its object overload so that the reflection lookup is
            // not ambiguous among its many overloads.
            return DescriptorNulable<Int64>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToInt64", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<Int64>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int64);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
