/*
 * Flags enum: the two bits combine, so Entrada | Salida is 0x03.
 */
using System;

namespace Dalrazo.Bd.Expresiones
{
	[Flags]
	internal enum Direccion
	{
		Entrada = 0x01,

		Salida  = 0x02
	}
}
