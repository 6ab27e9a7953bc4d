/*
 * A statement that writes its own IL into the ILGenerator passed to Generar.
 */
using System.Reflection.Emit;

namespace Dalrazo.Bd.Sentencias
{
	internal interface ISentencia
	{
		void Generar(ILGenerator p_codigo);
	}
}
