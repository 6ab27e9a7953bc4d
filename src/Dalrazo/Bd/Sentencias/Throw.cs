/*
 * Emits code that creates a new instance of the exception type with its parameterless constructor,
 * then throws that instance.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Sentencias
{
    internal class Throw : ISentencia
    {
        private Type excepcion;

        public Throw(Type p_excepcion)
        {
            excepcion = p_excepcion;
        }

        public void Generar(ILGenerator p_codigo)
        {
            p_codigo.Emit(OpCodes.Newobj, excepcion.GetConstructor(Type.EmptyTypes));
            p_codigo.Emit(OpCodes.Throw);
        }
    }
}
