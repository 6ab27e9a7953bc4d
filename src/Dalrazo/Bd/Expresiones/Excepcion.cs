using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Excepción capturada por un bloque catch.
	/// </summary>
	internal class Excepcion
		: Variable
	{
		public Excepcion(Type p_tipo)
			: base(p_tipo)
		{
		}

		/// <summary>
		/// Guarda la excepción que el bloque catch recibe en la pila.
		/// </summary>
		public void Inicializar(ILGenerator p_codigo)
		{
			// The caught exception is on the stack on entry to the handler, so this store must be
			// the first code emitted there.
			p_codigo.Emit(OpCodes.Stloc, this.Local(p_codigo));
		}
	}
}
