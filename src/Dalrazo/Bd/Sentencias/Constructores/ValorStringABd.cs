/*
 * Turns a reference into the object sent to the database. A non-null value passes through
 * unchanged, and null is replaced by DBNull.Value.
 */
using System;
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;

namespace Dalrazo.Bd.Sentencias.Constructores
{
    /// <summary>
    /// Referencia convertida a valor de la base de datos: null da DBNull.Value.
    /// </summary>
    internal class ValorStringABd : IExpresion
    {
        private IExpresion valor;

        public Type Tipo
        {
            get { return typeof(object); }
        }

        public ValorStringABd(IExpresion p_valor)
        {
            valor = p_valor;
        }

        public void Obtener(ILGenerator p_codigo)
        {
            var fin = p_codigo.DefineLabel();
            valor.Obtener(p_codigo);
            p_codigo.Emit(OpCodes.Dup);
            // Brtrue consumes the copy. A non-null value jumps to the end with the original still
            // on the stack. A null value falls through, is popped, and is replaced by the static
            // DBNull.Value field.
            p_codigo.Emit(OpCodes.Brtrue, fin);
            p_codigo.Emit(OpCodes.Pop);
            p_codigo.Emit(OpCodes.Ldsfld, typeof(DBNull).GetField("Value"));
            p_codigo.MarkLabel(fin);
        }
    }
}
