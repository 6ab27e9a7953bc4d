/*
 * Supplies plain and nullable Int32 descriptors for generated OleDb code. Both hand parameter
 * setup to DescriptorTipoNumerico with DbType.Int32 and write literals unquoted. Reads use
 * Convert.ToInt32, and writes use ValorBoxing or DescriptorNulable<Int32>.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorInt32 : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Int32); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // The generated Convert.ToInt32 call throws OverflowException when the stored number
            // lies outside the Int32 range, for example 3000000000.
            return Expresion.Llamada("ToInt32", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only supplies the
            // DbType.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int32);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorInt32Nulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Int32); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToInt32 is fetched by its object overload so that the reflection lookup is
            // not ambiguous among its many overloads.
            return DescriptorNulable<Int32>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToInt32", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<Int32>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Int32);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
