namespace Dalrazo.Bd
{
	/// <summary>
	/// Interfaz de los elementos de los que se pueden obtener atributos
	/// de decoración.
	/// </summary>
	internal interface IDecorable
	{
		/// <summary>
		/// Returns the single attribute of type T, or the default when there is none.
		/// </summary>
		T ObtenerAtributo<T>();
	}
}
