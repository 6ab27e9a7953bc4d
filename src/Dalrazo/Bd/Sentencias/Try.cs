/*
 * Wraps the IL of cuerpo in an exception block. BeginExceptionBlock opens the protected region,
 * and EndExceptionBlock closes the whole construct.
 */
using System.Reflection.Emit;

namespace Dalrazo.Bd.Sentencias
{
    internal class Try : ISentencia
    {
        private ISentencia cuerpo;

        public Try(ISentencia p_cuerpo)
        {
            cuerpo = p_cuerpo;
        }

        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.BeginExceptionBlock();
            cuerpo.Generar(p_codigo);
            p_codigo.EndExceptionBlock();
        }
    }
}
