using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Valor convertido a object; los tipos valor se encapsulan.
	/// </summary>
	internal class ValorBoxing
		: IExpresion
	{
		private IExpresion valor;

		public Type Tipo
		{
			get { return typeof(object); }
		}

		public ValorBoxing(IExpresion p_valor)
		{
			this.valor = p_valor;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			this.valor.Obtener(p_codigo);
			// Reference types are left as they are. Only value types need boxing to become object.
			if (this.valor.Tipo.IsValueType)
				p_codigo.Emit(OpCodes.Box, this.valor.Tipo);
		}
	}
}
