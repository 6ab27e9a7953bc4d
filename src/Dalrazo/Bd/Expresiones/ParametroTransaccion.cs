using System.Data;

namespace Dalrazo.Bd.Expresiones
{
	/// <summary>
	/// Primer parámetro de los métodos generados: la transacción sobre la
	/// que se ejecuta la llamada.
	/// </summary>
	internal class ParametroTransaccion
		: Parametro
	{
		/// <summary>
		/// Position 0 is the delegate's first argument because the generated methods are static.
		/// </summary>
		public ParametroTransaccion()
			: base(0, "transaccion", typeof(IDbTransaction), Direccion.Entrada)
		{
		}
	}
}
