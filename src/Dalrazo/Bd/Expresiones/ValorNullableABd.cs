using System;
using System.Reflection.Emit;
using Dalrazo.Bd.Sentencias.Constructores;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Nullable&lt;T&gt; convertido a valor de la base de datos: sin valor da
	/// DBNull.Value.
	/// </summary>
	internal class ValorNullableABd<T>
		: IExpresion
		where T : struct
	{
		private IDireccionable valor;

		public Type Tipo
		{
			// Always a reference, since the boxing step produces object.
			get { return typeof(object); }
		}

		public ValorNullableABd(IDireccionable p_valor)
		{
			this.valor = p_valor;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// Un Nullable<T> sin valor se encapsula como null.
			new ValorStringABd(new ValorBoxing(this.valor)).Obtener(p_codigo);
		}
	}
}
