/*
 * Supplies plain and nullable float descriptors for generated OleDb code. Both hand parameter
 * setup to DescriptorTipoNumerico with DbType.Single and write literals unquoted. Reads use
 * Convert.ToSingle, and writes use ValorBoxing or DescriptorNulable<Single>.
 */
using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorSingle : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Single); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToSingle narrows a double to the nearest float, so 0.1 read as a double
            // comes back as roughly 0.1000000015.
            return Expresion.Llamada("ToSingle", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; this class only supplies the
            // DbType.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Single);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorSingleNulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Single); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            // Convert.ToSingle is fetched by its object overload, since a lookup by name alone
            // would be ambiguous among its overloads.
            return DescriptorNulable<Single>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToSingle", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<Single>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Single);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
