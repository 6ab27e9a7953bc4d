using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Variable local del método que se genera; se declara al usarse
	/// por primera vez.
	/// </summary>
	internal class Variable
		: IExpresion, IAsignable
	{
		private LocalBuilder local;

		public Type Tipo
		{
			get;
			private set;
		}

		public Variable(Type p_tipo)
		{
			this.Tipo = p_tipo;
		}

		protected LocalBuilder Local(ILGenerator p_codigo)
		{
			// Declared in the first generator it meets and kept afterwards, so one instance must
			// only be used within a single method body.
			if (this.local == null)
				this.local = p_codigo.DeclareLocal(this.Tipo);
			return this.local;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			p_codigo.Emit(OpCodes.Ldloc, this.Local(p_codigo));
		}

		public void Establecer(IExpresion p_valor, ILGenerator p_codigo)
		{
			p_valor.Obtener(p_codigo);
			p_codigo.Emit(OpCodes.Stloc, this.Local(p_codigo));
		}
	}
}
