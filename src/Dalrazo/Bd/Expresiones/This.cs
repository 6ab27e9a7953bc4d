using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Objeto sobre el que se ejecuta el método que se genera.
	/// </summary>
	internal class This
		: IExpresion
	{
		public Type Tipo
		{
			get;
			private set;
		}

		public This(Type p_tipo)
		{
			this.Tipo = p_tipo;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// Argument 0 is this only in instance methods. Static dynamic methods receive no This.
			p_codigo.Emit(OpCodes.Ldarg_0);
		}
	}
}
