/*
 * Emits rethrow, which IL permits only inside a catch handler.
 */
using System.Reflection.Emit;

namespace Dalrazo.Bd.Sentencias
{
    internal class Rethrow : ISentencia
    {
        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Rethrow);
        }
    }
}
