/*
 * A statement that emits no IL, for places where a statement is required.
 */
using System.Reflection.Emit;

namespace Dalrazo.Bd.Sentencias
{
    internal class Nop : ISentencia
    {
        public void Generar(ILGenerator p_codigo)
        {
        }
    }
}
