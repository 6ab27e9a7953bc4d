/*
 * Exception raised when building a data-access delegate fails; Funcion records the name of the
 * delegate type involved, and the optional inner exception keeps the original error.
 */
using Dalrazo.Bd;
using System;
using System.Reflection.Emit;
namespace Dalrazo
{
	[Serializable]
	public class DalrazoException : Exception
	{
		public string Funcion { // Nombre de la función que produce la excepción.
			get;
			private set;
		}
		public DalrazoException(string p_mensaje, string p_funcion)
			: base(p_mensaje) {
			this.Funcion = p_funcion;
		}
		public DalrazoException(string p_mensaje, string p_funcion, Exception p_origen)
			: base(p_mensaje, p_origen) {
			this.Funcion = p_funcion;
		}
		/// <summary>
		/// Deserialization constructor: it only passes the data through to Exception.
		/// </summary>
		protected DalrazoException(System.Runtime.Serialization.SerializationInfo p_info, System.Runtime.Serialization.StreamingContext p_contexto)
			: base(p_info, p_contexto) {
			// Do nothing.
		}
	}
}
