using System;

using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using System.Data;
using System.Reflection;

namespace Dalrazo.Bd.OleDb.Descriptores
{
    class DescriptorDouble : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Double); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            return Expresion.Llamada("ToDouble", typeof(Convert), p_valorBd);
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return new ValorBoxing(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            // Setup is shared with the other numeric descriptors; only the DbType is chosen here.
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }

    class DescriptorDoubleNulable : IDescriptorTipo
    {
        public Type Tipo { get { return typeof(Double); } }

        public IExpresion ComoValorNet(IExpresion p_valorBd)
        {
            return DescriptorNulable<Double>.Convertir(p_valorBd, typeof(Convert).GetMethod("ToDouble", new Type[] { typeof(object) }));
        }

        public IExpresion ComoValorBd(IDireccionable p_valor)
        {
            return DescriptorNulable<Double>.ConvertirBd(p_valor);
        }

        public ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable)
        {
            return DescriptorTipoNumerico.InicializacionParametroBd(p_parametroBd, p_decorable, DbType.Double);
        }

        public string FormatoLiteral { get { return "{0}"; } }
    }
}
