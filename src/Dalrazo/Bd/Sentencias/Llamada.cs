/*
 * Emits IL for a method call used as a statement. It looks up the method on tipo by name and by
 * the types of the argument expressions, lets ValorLlamada emit the call, and then discards any
 * returned value.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;

namespace Dalrazo.Bd.Sentencias
{
    internal class Llamada : ISentencia
    {
        private IExpresion receptor;
        private String nombre;
        private Type tipo;
        private IExpresion[] parametros;

        public Llamada(IExpresion p_receptor, String p_nombre, Type p_tipo, IExpresion[] p_parametros)
        {
            receptor = p_receptor;
            nombre = p_nombre;
            tipo = p_tipo;
            parametros = p_parametros;
        }

        public void Generar(ILGenerator p_codigo)
        {
            Type[] tiposParametros;
            // With no argument expressions, the lookup can match only a parameterless overload.
            if (parametros == null)
                tiposParametros = Type.EmptyTypes;
            else
                tiposParametros = parametros.Select(p_valor => p_valor.Tipo).ToArray();

            MethodInfo metodo = tipo.GetMethod(nombre, tiposParametros);
            new ValorLlamada(receptor, parametros, metodo).Obtener(p_codigo);

            // A statement must leave the evaluation stack as it found it, so a non-void result is
            // popped.
            if (metodo.ReturnType != typeof(void))
                p_codigo.Emit(OpCodes.Pop);
        }
    }
}
