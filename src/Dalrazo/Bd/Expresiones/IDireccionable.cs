/*
 * Extends IExpresion with ObtenerDireccion, a second operation that emits IL into an ILGenerator.
 */
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
  internal interface IDireccionable : IExpresion
  {
    void ObtenerDireccion(ILGenerator p_codigo);
  }
}
