/*
 * A statement that assigns a value expression to an assignable target, with the target writing the
 * IL itself.
 */
using Dalrazo.Bd.Expresiones;
using System.Reflection.Emit;
namespace Dalrazo.Bd.Sentencias
{
	internal class Asignacion
		:ISentencia
	{
		// Lado asignable.
		private IAsignable asignable;
		// Valor a asignar.
		private IExpresion valor;

		public Asignacion(IAsignable p_asignable, IExpresion p_valor) {
			this.asignable = p_asignable;
			this.valor = p_valor;
		}
		/// <summary>
		/// The target receives the value expression unevaluated, so it decides the order in which
		/// the value and the store are written.
		/// </summary>
		public void Generar(ILGenerator p_codigo) {
			this.asignable.Establecer(this.valor, p_codigo);
		}
	}
}
