using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Interfaz de las expresiones a las que se les puede asignar
	/// un valor.
	/// </summary>
	internal interface IAsignable
	{
		/// <summary>
		/// Emits into p_codigo the IL that assigns p_valor to this expression.
		/// </summary>
		void Establecer(IExpresion p_valor, ILGenerator p_codigo);
	}
}
