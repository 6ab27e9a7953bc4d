/*
 * Gives a method's result and parameter types; Generar adds it to a TypeBuilder.
 */
using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd
{
	internal interface IMetodo
	{
		Type Resultado
		{
			get;
		}

		Type[] Parametros
		{
			get;
		}

		MethodBuilder Generar(TypeBuilder p_tipo);
	}
}
