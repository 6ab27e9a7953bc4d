using System;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Bd.Sentencias;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Valor de la base de datos convertido a Nullable&lt;T&gt;: el NULL de la
	/// base de datos da un Nullable&lt;T&gt; sin valor.
	/// </summary>
	internal class ValorBdANullable<T>
		: IExpresion
		where T : struct
	{
		private IExpresion valorBd;
		private MethodInfo metodoConversion;

		public Type Tipo
		{
			// A database NULL gives a Nullable<T> without a value.
			get { return typeof(T?); }
		}

		public ValorBdANullable(IExpresion p_valorBd, MethodInfo p_metodoConversion)
		{
			this.valorBd = p_valorBd;
			this.metodoConversion = p_metodoConversion;
		}

		public void Obtener(ILGenerator p_codigo)
		{
			// The raw database value is pushed first. The conversion code built by
			// ConvertirValorBd is emitted after it.
			this.valorBd.Obtener(p_codigo);
			Sentencia.ConvertirValorBd<T>(this.valorBd, this.metodoConversion).Generar(p_codigo);
		}
	}
}
