/*
 * Turns a database value into a string expression. DBNull becomes null, and any other value is
 * cast to string.
 */
using System;
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;

namespace Dalrazo.Bd.Sentencias.Constructores
{
    /// <summary>
    /// Valor de la base de datos convertido a texto: DBNull da null.
    /// </summary>
    internal class ValorBdAString : IExpresion
    {
        private IExpresion valor;

        public Type Tipo
        {
            get { return typeof(string); }
        }

        public ValorBdAString(IExpresion p_valor)
        {
            valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            var texto = p_codigo.DefineLabel();
            var fin = p_codigo.DefineLabel();
            valor.Obtener(p_codigo);
            // Dup keeps a copy for the cast, because Isinst consumes the value it tests.
            p_codigo.Emit(OpCodes.Dup);
            p_codigo.Emit(OpCodes.Isinst, typeof(DBNull));
            p_codigo.Emit(OpCodes.Brfalse, texto);
            // In the DBNull branch the copy is dropped and null is pushed, so both paths leave
            // exactly one string. On the other path, Castclass lets null through and throws
            // InvalidCastException for a non-string value.
            p_codigo.Emit(OpCodes.Pop);
            p_codigo.Emit(OpCodes.Ldnull);
            p_codigo.Emit(OpCodes.Br, fin);
            p_codigo.MarkLabel(texto);
            p_codigo.Emit(OpCodes.Castclass, typeof(string));
            p_codigo.MarkLabel(fin);
        }
    }
}
