/*
 * Emits a return from the generated method, pushing valor's result first when a value is given.
 */
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;

namespace Dalrazo.Bd.Sentencias
{
    internal class Return : ISentencia
    {
        private IExpresion valor;

        public Return(IExpresion p_valor)
        {
            valor = p_valor;
        }

        public void Generar(ILGenerator p_codigo)
        {
            // A null valor gives a bare ret, as in a void method.
            if (valor != null)
                valor.Obtener(p_codigo);

            p_codigo.Emit(OpCodes.Ret);
        }
    }
}
