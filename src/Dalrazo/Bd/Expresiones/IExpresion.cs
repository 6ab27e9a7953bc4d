using System;
using System.Reflection.Emit;

namespace Dalrazo.Bd.Expresiones
{
	internal interface IExpresion
	{
	  /// <summary>
	  /// Devuelve el tipo de la expresión.
	  /// </summary>
		Type Tipo
		{
			get;
		}

    /// <summary>
    /// Emits into p_codigo the IL that produces this expression's value, typed Tipo.
    /// </summary>
    void Obtener(ILGenerator p_codigo);
	}
}
