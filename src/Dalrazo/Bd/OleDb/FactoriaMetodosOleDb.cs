/*
 * Builds database calls at run time by emitting code from delegate types. A factory receives a
 * delegate type and reads its Invoke signature. When the result is IEnumerable<T>, it emits a
 * dynamic assembly with two classes: a row class implementing T, and an enumerator that runs a
 * stored procedure or SQL text on first use and builds one row object per reader row. Any other
 * result becomes a method that runs a stored procedure with ExecuteNonQuery and copies output and
 * return values back. The first delegate argument supplies the IDbTransaction, and IDescriptorTipo
 * entries convert each value between .NET and database form.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Sentencias;
using Expr = Dalrazo.Bd.Expresiones.Expresion;
using Sentencia = Dalrazo.Bd.Sentencias.Sentencia;
using PropertyAttributes = System.Reflection.PropertyAttributes;

namespace Dalrazo.Bd.OleDb
{
	/// <summary>
	/// Holds no state of its own; the descriptor dictionary reaches the generators only through the
	/// closures returned by the two factory methods.
	/// </summary>
	static class FactoriaMetodosOleDb
	{
		/// <summary>
		/// Calling the returned closure with a delegate type emits a new assembly or dynamic method
		/// every time; nothing in this class caches the result per delegate type.
		/// </summary>
		public static Func<Type, Delegate> CrearFactoria(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
		{
			return p_tipoDelegado => Crear(p_tipos, p_tipoDelegado, p_tipoConexion);
		}

		/// <summary>
		/// Picks the generator from Invoke's return type, and only an exact IEnumerable&lt;&gt;
		/// generic definition counts. A delegate returning IEnumerable&lt;IFila&gt; goes to
		/// CrearMetodoEnumerable, while one returning void, int or List&lt;IFila&gt; goes to
		/// CrearMetodoNonQuery.
		/// </summary>
		private static Delegate Crear(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, string p_tipoConexion)
		{
			var v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
			// Only an attribute declared on the delegate type itself is read, and SingleOrDefault
			// throws if more than one is found. Without the attribute, the CLR type name becomes
			// the procedure name.
			var v_nombreFuncion = ((NombreAttribute) p_tipoDelegado.GetCustomAttributes(typeof(NombreAttribute), false).SingleOrDefault())?.Nombre ?? p_tipoDelegado.Name;
			var v_tipoResultado = v_especificacionMetodo.ReturnType;
			var v_parametros = v_especificacionMetodo.GetParameters();

			MetodoDinamico v_metodoDinamico;
			if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerable(p_tipos, v_nombreFuncion, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros);
			else
				v_metodoDinamico = CrearMetodoNonQuery(p_tipos, v_nombreFuncion, v_especificacionMetodo, v_parametros);

			return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
		}

		/// <summary>
		/// Same shape as CrearFactoria, but for delegates whose second argument carries SQL text
		/// run as CommandType.Text.
		/// </summary>
		public static Func<Type, Delegate> CrearFactoriaSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_tipoConexion)
		{
			return p_tipoDelegado => CrearSql(p_tipos, p_tipoDelegado, p_tipoConexion);
		}

		/// <summary>
		/// NombreAttribute is not consulted because the command text comes from a call argument. A
		/// non-enumerable return type raises NotSupportedException when the closure is called, not
		/// when it is created.
		/// </summary>
		private static Delegate CrearSql(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, string p_tipoConexion)
		{
			var v_especificacionMetodo = p_tipoDelegado.GetMethod("Invoke");
			var v_tipoResultado = v_especificacionMetodo.ReturnType;
			var v_parametros = v_especificacionMetodo.GetParameters();

			MetodoDinamico v_metodoDinamico;
			if (v_tipoResultado.IsGenericType && v_tipoResultado.GetGenericTypeDefinition() == typeof(IEnumerable<>))
				v_metodoDinamico = CrearMetodoEnumerableSql(p_tipos, p_tipoDelegado, v_especificacionMetodo, v_tipoResultado, v_parametros);
			else
				throw new NotSupportedException();

			return v_metodoDinamico.GenerarDelegado(p_tipoDelegado);
		}

		/// <summary>
		/// Finds the descriptor for a parameter, column or return type. By-ref types from ref and
		/// out parameters are first reduced to their element type, so an out int uses the
		/// descriptor registered for int. A type absent from the dictionary makes the indexer throw
		/// while the delegate is being generated, before it can ever run.
		/// </summary>
		private static IDescriptorTipo ObtenerDescriptor(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipo)
		{
			if (p_tipo.IsByRef)
				p_tipo = p_tipo.GetElementType();
			return p_tipos[p_tipo];
		}

		/// <summary>
		/// Builds the deferred stored-procedure reader: a run-only assembly and module per delegate
		/// type, a row class, an enumerator class, and a dynamic method that only constructs the
		/// enumerator.
		/// </summary>
		private static MetodoDinamico CrearMetodoEnumerable(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros)
		{
			// AssemblyBuilderAccess.Run keeps the assembly in memory. Its names come from the
			// delegate name, e.g. "Buscar_Ensamblado".
			var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.Run);
			var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

			MetodoDinamico v_metodoDinamico = null;
			// The callbacks nest: the row type is passed to CrearTipoEnumerador, whose callback
			// receives the enumerator type and only then builds the dynamic method that
			// instantiates it. v_metodoDinamico is set inside the innermost callback, so it
			// remains null unless that callback has run before the return below.
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_tipoElemento => CrearTipoEnumerador(p_tipos, v_modulo, p_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_tipoEnumerador =>
				{
					ParametroTransaccion v_transaccion = new ParametroTransaccion();
					// DefaultIfEmpty on an empty sequence yields exactly one item, the
					// ParametroTransaccion, which fills the first slot; the remaining Invoke
					// parameters follow in order. For Invoke(IDbTransaction t, int id) the list is
					// [transaction, id].
					var v_parametros = Enumerable.Empty<IParametro>().DefaultIfEmpty(v_transaccion).Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expr.Parametro(p_info)).Cast<IParametro>()).ToArray();
					// The delegate body only does "return new Enumerador(args)". Calling the
					// delegate is cheap and does not execute the procedure; that happens on the
					// first MoveNext.
					v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this => Sentencia.Return(Expr.Instancia(p_tipoEnumerador, v_parametros)));
				}));
			v_ensamblado.Generar();

			return v_metodoDinamico;
		}

		/// <summary>
		/// Emits one sealed class that is both the enumerable and its enumerator. Its fields hold a
		/// copy of each delegate argument, plus estado_ (0 before the first MoveNext, 1 once the
		/// reader is open), current_, command_ and dataReader_. Both Current getters and the
		/// generic GetEnumerator are tied to their interface methods through Sobrecarga.
		/// </summary>
		private static void CrearTipoEnumerador(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Action<Type> p_callback)
		{
			var v_tipoInterfazEnumerador = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			var v_tipoInterfazEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			var v_interfaces = new[] { v_tipoInterfazEnumerador, typeof(IEnumerator), v_tipoInterfazEnumerable, typeof(IEnumerable), typeof(IDisposable) };

			var v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_interfaces, p_callback);

			// One field per Invoke parameter, named with a trailing underscore, e.g. "id_". Field
			// i always matches parameter i, so field 0 holds the transaction; MoveNext and
			// GetEnumerator index by that position.
			var v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
			var v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
			var v_tipoCurrent = p_tipoResultado.GetGenericArguments()[0];
			var v_current = v_enumerador.DefinirCampo("current_", v_tipoCurrent, FieldAttributes.Private);

			var v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			var v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

			// FamANDAssem | Family together equal MethodAttributes.Public. Argument index Position
			// + 1 skips the implicit this at index 0. Resetting estado_ to 0 and clearing the
			// other fields puts every new instance before the first row.
			var v_constructor = new Constructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.Standard, v_enumerador.builder, p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(), p_this => Sentencia.Nop()
				.Luego(EnumerableHelper.Zip(p_parametros, v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expr.Campo(p_this, p_campo), Expr.Parametro(p_parametro, p_parametro.Position + 1))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_estado), Expr.Entero(0)))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_current), Expr.Nulo))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_comando), Expr.Nulo))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_dataReader), Expr.Nulo))
				.Luego(Sentencia.Return())
			);
			v_enumerador.Insertar(v_constructor);

			// Non-generic IEnumerator.Current, emitted as a private final method and mapped
			// explicitly to the interface getter. It returns the same current_ field as the
			// generic property.
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, typeof(object), Type.EmptyTypes, p_this => Sentencia.Return(Expr.Campo(p_this, v_current))).Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));

			// Reset throws NotSupportedException, since a data reader only moves forward; a fresh
			// enumeration comes from GetEnumerator.
			v_enumerador.Insertar(new Metodo("Reset", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), Type.EmptyTypes, p_this => Sentencia.Throw(typeof(NotSupportedException)).Luego(Sentencia.Return())));

			// The two Current properties share one name and differ only in their explicit
			// interface mappings.
			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, v_tipoCurrent, Type.EmptyTypes, p_this => Sentencia.Return(Expr.Campo(p_this, v_current))).Sobrecarga(v_tipoInterfazEnumerador.GetProperty("Current").GetGetMethod())));

			CrearMetodoMoveNext(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader);

			// The non-generic IEnumerable.GetEnumerator throws NotSupportedException. Only the
			// generic overload, which foreach over IEnumerable<T> and LINQ call, returns an
			// enumerator.
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(IEnumerator), Type.EmptyTypes, p_this => Sentencia.Throw(typeof(NotSupportedException)).Luego(Sentencia.Return())));

			// Returns a new instance built from the stored argument fields, so it starts in state
			// 0 and each enumeration runs the procedure again. When callers use foreach, the
			// instance returned by the delegate itself is never advanced.
			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, v_tipoInterfazEnumerador, Type.EmptyTypes, p_this => Sentencia.Return(Expr.Instancia(v_constructor, v_campos.Select(p_campo => Expr.Campo(p_this, p_campo)).ToArray()))).Sobrecarga(v_tipoInterfazEnumerable.GetMethod("GetEnumerator")));

			// Disposes the reader before the command and nulls each field after disposing it. A
			// second Dispose therefore finds both fields null and skips them, and an enumerator
			// that never ran MoveNext only writes the "<<< name()" trace.
			v_enumerador.Insertar(new Metodo("Dispose", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), Type.EmptyTypes, p_this => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Si(Expr.No(Expr.Igual(Expr.Campo(p_this, v_dataReader), Expr.Nulo)), Sentencia.Luego(Sentencia.Llamada(Expr.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)), Sentencia.Asignacion(Expr.Campo(p_this, v_dataReader), Expr.Nulo))), Sentencia.Si(Expr.No(Expr.Igual(Expr.Campo(p_this, v_comando), Expr.Nulo)), Sentencia.Luego(Sentencia.Llamada(Expr.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)), Sentencia.Asignacion(Expr.Campo(p_this, v_comando), Expr.Nulo)))), Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($"<<< {p_nombreFuncion}()"))), Sentencia.Return())));
		}

		/// <summary>
		/// Emits MoveNext as a two-state machine. State 0 takes the transaction from field 0 and
		/// creates a stored-procedure command on its connection. It then adds parameters, traces
		/// the call, runs ExecuteReader, stores command and reader in fields, prints the column
		/// header and switches to state 1. State 1 reloads command and reader from the fields. Both
		/// states then call Read and either return false or build the next row.
		/// </summary>
		private static void CrearMetodoMoveNext(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader)
		{
			var v_comando = new Variable(typeof(IDbCommand));
			var v_transaccion = new Variable(typeof(IDbTransaction));
			var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			var v_crono = new Variable(typeof(Stopwatch));
			// Properties of T in reflection order. This order fixes both the row constructor's
			// parameters and the reader ordinals: column 0 feeds the first property, column 1 the
			// second, and so on, so result columns must come in that order.
			var v_propiedades = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();

			var v_dataReader = new Variable(typeof(IDataReader));
			// Pairs each non-transaction parameter with its field, a local for its IDataParameter,
			// and its descriptor. Skip(1) on both arrays keeps them aligned after the transaction
			// at index 0 is dropped.
			var v_parametros = EnumerableHelper.Zip(p_parametros.Skip(1), p_campos.Skip(1), (p_parametro, p_campo) => new
			{
				Parametro = p_parametro,
				Campo = p_campo,
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType)
			}).ToArray();
			// Descriptor per column by property position; an unregistered property type fails
			// here, while the enumerator is still being generated.
			var v_columnas = v_propiedades.Select((p_propiedad, p_indice) => new
			{
				Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType),
				Posicion = p_indice
			}).ToArray();

			// Holds the Read result. A false result returns false and leaves current_ holding the
			// last row built.
			var v_resultado = new Variable(typeof(bool));
			// Each DB parameter is created, added, set up by its descriptor and given its
			// converted field value. The trace text comes from each descriptor's FormatoLiteral
			// with a placeholder counted after the transaction: for (t, id, nombre) the
			// placeholders are {0} and {1}, filled from id_ and nombre_. Out parameters print only
			// their name. For properties Id and Nombre, the header is "    Id\tNombre", the
			// underline "    --\t------", and each row is traced as "    {0}\t{1}" before get_Item
			// values pass through ComoValorNet into the row constructor.
			p_enumerador.Insertar(new Metodo("MoveNext", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(bool), Type.EmptyTypes, p_this => Sentencia.Si(Expr.Igual(Expr.Campo(p_this, p_estado), Expr.Entero(0)),
				Sentencia.Asignacion(v_transaccion, Expr.Campo(p_this, p_campos[0]))
				.Luego(Sentencia.Asignacion(v_comando, Expr.Llamada(Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expr.Entero((int) CommandType.StoredProcedure)))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expr.Texto(p_nombreFuncion)))
				.Luego(Sentencia.Asignacion(v_coleccionParametros, Expr.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
				.Luego(v_parametros.Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expr.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
					.Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
					.Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expr.Campo(p_this, p_parametro.Campo))))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_comando), v_comando))
				.LuegoSi(p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto($">>> {p_nombreFuncion}({p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)})"), Expr.Array<object>(p_campos.Skip(1).Select(p_campo => Expr.ComoReferencia(Expr.Campo(p_this, p_campo))).ToArray()))))
				.LuegoSi(!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($">>> {p_nombreFuncion}()")))
				.Luego(Sentencia.Asignacion(v_dataReader, Expr.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_dataReader), v_dataReader))
				.Luego(Sentencia.Asignacion(v_crono, Expr.Llamada("StartNew", typeof(Stopwatch))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => p_propiedad.Name).Aggregate((a, b) => a + "\t" + b))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => new string('-', p_propiedad.Name.Length)).Aggregate((a, b) => a + "\t" + b))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_estado), Expr.Entero(1))),
				Sentencia.Asignacion(v_comando, Expr.Campo(p_this, p_comando))
				.Luego(Sentencia.Asignacion(v_dataReader, Expr.Campo(p_this, p_dataReader)))
				)
				.Luego(Sentencia.Asignacion(v_resultado, Expr.Llamada(Expr.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))))
				.Luego(Sentencia.Si(Expr.No(v_resultado), Sentencia.Return(Expr.Entero(0))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => "{" + p_indice + "}").Aggregate((a, b) => a + "\t" + b)),
					Expr.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expr.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expr.Entero(p_indice))).ToArray())
				)))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_current), Expr.Instancia(p_tipoElemento, v_columnas.Select(p_propiedad => Expr.ComoValorNet(Expr.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expr.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)).ToArray())))
				.Luego(Sentencia.Return(Expr.Entero(1)))
			));
		}

		/// <summary>
		/// Emits the sealed row class "&lt;Delegado&gt;_Item" implementing T. It has one private
		/// field per property ("_" plus the name), a constructor taking the values in property
		/// order, and a getter per property returning its field. No setters are emitted, so a row
		/// cannot change after construction.
		/// </summary>
		private static void CrearTipoElemento(Modulo p_modulo, Type p_tipoDelegado, Type p_tipoResultado, Action<Type> p_callback)
		{
			var v_interfazElemento = p_tipoResultado.GetGenericArguments();

			// The callback receives this type so the enumerator can instantiate it.
			var v_tipo = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Item", TypeAttributes.Sealed, typeof(object), v_interfazElemento, p_callback);
			var v_propiedades = v_interfazElemento.SelectMany(p_tipoElemento => p_tipoElemento.GetProperties()).ToArray();
			var v_campos = v_propiedades.Select(p_propiedad => v_tipo.DefinirCampo("_" + p_propiedad.Name, p_propiedad.PropertyType, FieldAttributes.Private)).ToArray();

			// Argument index p_indice + 1 skips this at index 0. For properties Id and Nombre the
			// constructor is (Id, Nombre) and stores into _Id and _Nombre.
			v_tipo.Insertar(new Constructor(MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName | MethodAttributes.FamANDAssem | MethodAttributes.Family, CallingConventions.HasThis, v_tipo.builder, v_propiedades.Select(p_propiedad => p_propiedad.PropertyType).ToArray(), p_this => Sentencia.Nop().Luego(v_campos.Select((p_campo, p_indice) => new { Parametro = Expr.Parametro(p_indice + 1, p_campo.Nombre, p_campo.Tipo, Direccion.Entrada), Campo = Expr.Campo(p_this, p_campo) }).Select(p_par => Sentencia.Asignacion(p_par.Campo, p_par.Parametro))).Luego(Sentencia.Return())));
			// Getters are public virtual with NewSlot and named like the interface accessors, e.g.
			// get_Nombre. Matching name and signature is how they implement T's getters.
			v_tipo.Insertar(EnumerableHelper.Zip(v_propiedades, v_campos, (p_info, p_campo) => new { Nombre = p_info.Name, Campo = p_campo }).Select(p_par => new Propiedad(p_par.Nombre, PropertyAttributes.None, new Metodo("get_" + p_par.Nombre, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, p_par.Campo.Tipo, Type.EmptyTypes, p_this => Sentencia.Return(Expr.Campo(p_this, p_par.Campo))))));
		}

		/// <summary>
		/// Same structure as CrearMetodoEnumerable but for ad hoc SQL. With fewer than two
		/// parameters (transaction and SQL text), the exception is thrown at generation time.
		/// </summary>
		private static MetodoDinamico CrearMetodoEnumerableSql(IDictionary<Type, IDescriptorTipo> p_tipos, Type p_tipoDelegado, MethodInfo p_especificacionMetodo, Type p_tipoResultado, ParameterInfo[] p_parametros)
		{
			if (p_parametros.Length < 2)
				throw new InvalidOperationException("No puede crearse función si no tiene al menos los parámetros transacción y sql de tipo IDbTransaction y string respectivamente");
			// "<Delegado>_Sql" only labels trace lines; the command text is read from the second
			// argument at run time.
			var v_nombreFuncion = string.Format("{0}_Sql", p_tipoDelegado.Name);

			var v_ensamblado = new Ensamblado(p_tipoDelegado.Name + "_Ensamblado", AssemblyBuilderAccess.Run);
			var v_modulo = v_ensamblado.DefinirModulo(p_tipoDelegado.Name + "_Modulo");

			MetodoDinamico v_metodoDinamico = null;
			CrearTipoElemento(v_modulo, p_tipoDelegado, p_tipoResultado, p_tipoElemento => CrearTipoEnumeradorSql(p_tipos, v_modulo, v_nombreFuncion, p_tipoDelegado, p_parametros, p_tipoResultado, p_tipoElemento, p_tipoEnumerador =>
				{
					ParametroTransaccion v_transaccion = new ParametroTransaccion();
					// Same argument list as the stored-procedure variant: the transaction first,
					// then the SQL text and the other Invoke parameters in order.
					var v_parametros = Enumerable.Empty<IParametro>().DefaultIfEmpty(v_transaccion).Concat(p_especificacionMetodo.GetParameters().Skip(1).Select(p_info => Expr.Parametro(p_info)).Cast<IParametro>()).ToArray();
					v_metodoDinamico = new MetodoDinamico(p_especificacionMetodo, p_this => Sentencia.Return(Expr.Instancia(p_tipoEnumerador, v_parametros)));
				}));
			v_ensamblado.Generar();

			return v_metodoDinamico;
		}

		/// <summary>
		/// Matches CrearTipoEnumerador except that MoveNext comes from CrearMetodoMoveNextSql. The
		/// SQL text is stored in a field like any other argument, so each GetEnumerator runs the
		/// same text again.
		/// </summary>
		private static void CrearTipoEnumeradorSql(IDictionary<Type, IDescriptorTipo> p_tipos, Modulo p_modulo, string p_nombreFuncion, Type p_tipoDelegado, ParameterInfo[] p_parametros, Type p_tipoResultado, Type p_tipoElemento, Action<Type> p_callback)
		{
			var v_tipoInterfazEnumerador = typeof(IEnumerator<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			var v_tipoInterfazEnumerable = typeof(IEnumerable<>).MakeGenericType(p_tipoResultado.GetGenericArguments());
			var v_interfaces = new[] { v_tipoInterfazEnumerador, typeof(IEnumerator), v_tipoInterfazEnumerable, typeof(IEnumerable), typeof(IDisposable) };

			var v_enumerador = p_modulo.DefinirTipo(p_tipoDelegado.Name + "_Enumerador", TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.AutoClass, typeof(object), v_interfaces, p_callback);

			var v_campos = p_parametros.Select(p_parametro => v_enumerador.DefinirCampo(p_parametro.Name + "_", p_parametro.ParameterType, FieldAttributes.Private)).ToArray();
			var v_estado = v_enumerador.DefinirCampo("estado_", typeof(int), FieldAttributes.Private);
			var v_tipoCurrent = p_tipoResultado.GetGenericArguments()[0];
			var v_current = v_enumerador.DefinirCampo("current_", v_tipoCurrent, FieldAttributes.Private);

			var v_comando = v_enumerador.DefinirCampo("command_", typeof(IDbCommand), FieldAttributes.Private);
			var v_dataReader = v_enumerador.DefinirCampo("dataReader_", typeof(IDataReader), FieldAttributes.Private);

			var v_constructor = new Constructor(MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig, CallingConventions.Standard, v_enumerador.builder, p_parametros.Select(p_parametro => p_parametro.ParameterType).ToArray(), p_this => Sentencia.Nop()
				.Luego(EnumerableHelper.Zip(p_parametros, v_campos, (p_parametro, p_campo) => Sentencia.Asignacion(Expr.Campo(p_this, p_campo), Expr.Parametro(p_parametro, p_parametro.Position + 1))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_estado), Expr.Entero(0)))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_current), Expr.Nulo))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_comando), Expr.Nulo))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, v_dataReader), Expr.Nulo))
				.Luego(Sentencia.Return())
			);
			v_enumerador.Insertar(v_constructor);

			v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, typeof(object), Type.EmptyTypes, p_this => Sentencia.Return(Expr.Campo(p_this, v_current))).Sobrecarga(typeof(IEnumerator).GetProperty("Current").GetGetMethod())));

			v_enumerador.Insertar(new Metodo("Reset", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), Type.EmptyTypes, p_this => Sentencia.Throw(typeof(NotSupportedException)).Luego(Sentencia.Return())));

            v_enumerador.Insertar(new Propiedad("Current", PropertyAttributes.None, new Metodo("get_Current", MethodAttributes.Private | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot | MethodAttributes.SpecialName, v_tipoCurrent, Type.EmptyTypes, p_this => Sentencia.Return(Expr.Campo(p_this, v_current))).Sobrecarga(v_tipoInterfazEnumerador.GetProperty("Current").GetGetMethod())));

            CrearMetodoMoveNextSql(p_tipos, p_nombreFuncion, p_tipoResultado, p_parametros, p_tipoElemento, v_enumerador, v_campos, v_estado, v_current, v_comando, v_dataReader);

			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(IEnumerator), Type.EmptyTypes, p_this => Sentencia.Throw(typeof(NotSupportedException)).Luego(Sentencia.Return())));

			v_enumerador.Insertar(new Metodo("GetEnumerator", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, v_tipoInterfazEnumerador, Type.EmptyTypes, p_this => Sentencia.Return(Expr.Instancia(v_constructor, v_campos.Select(p_campo => Expr.Campo(p_this, p_campo)).ToArray()))).Sobrecarga(v_tipoInterfazEnumerable.GetMethod("GetEnumerator")));

			v_enumerador.Insertar(new Metodo("Dispose", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(void), Type.EmptyTypes, p_this => Sentencia.Luego(Sentencia.Luego(Sentencia.Luego(Sentencia.Si(Expr.No(Expr.Igual(Expr.Campo(p_this, v_dataReader), Expr.Nulo)), Sentencia.Luego(Sentencia.Llamada(Expr.Campo(p_this, v_dataReader), "Dispose", typeof(IDisposable)), Sentencia.Asignacion(Expr.Campo(p_this, v_dataReader), Expr.Nulo))), Sentencia.Si(Expr.No(Expr.Igual(Expr.Campo(p_this, v_comando), Expr.Nulo)), Sentencia.Luego(Sentencia.Llamada(Expr.Campo(p_this, v_comando), "Dispose", typeof(IDisposable)), Sentencia.Asignacion(Expr.Campo(p_this, v_comando), Expr.Nulo)))), Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($"<<< {p_nombreFuncion}()"))), Sentencia.Return())));
		}

		/// <summary>
		/// Differs from CrearMetodoMoveNext in three steps. The command type is Text, with
		/// CommandText read from field 1. Each DB parameter gets ParameterName set to its C#
		/// parameter name. After every parameter is added, the command goes to
		/// OleDbCommandExtensions.ConvertNamedParametersToPositionalParameters, before
		/// ExecuteReader. State handling, row reading and tracing are unchanged.
		/// </summary>
		private static void CrearMetodoMoveNextSql(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, Type p_tipoResultado, ParameterInfo[] p_parametros, Type p_tipoElemento, Tipo p_enumerador, Campo[] p_campos, Campo p_estado, Campo p_current, Campo p_comando, Campo p_dataReader)
		{
			var v_comando = new Variable(typeof(IDbCommand));
			var v_transaccion = new Variable(typeof(IDbTransaction));
			var v_sql = new Variable(typeof(string));
			var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			var v_crono = new Variable(typeof(Stopwatch));
			var v_propiedades = p_tipoResultado.GetGenericArguments().SelectMany(p_interfazElemento => p_interfazElemento.GetProperties()).ToArray();

			var v_dataReader = new Variable(typeof(IDataReader));
			// Starts at index 1, so its first entry is the SQL text parameter. The generated body
			// skips that entry again, so DB parameters cover the third Invoke parameter onward:
			// for (t, sql, desde, hasta) only desde and hasta become IDataParameter objects.
			var v_parametros = EnumerableHelper.Zip(p_parametros.Skip(1), p_campos.Skip(1), (p_parametro, p_campo) => new
			{
				Parametro = p_parametro,
				Campo = p_campo,
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType)
			}).ToArray();
			var v_columnas = v_propiedades.Select((p_propiedad, p_indice) => new
			{
				Descriptor = ObtenerDescriptor(p_tipos, p_propiedad.PropertyType),
				Posicion = p_indice
			}).ToArray();

			var v_resultado = new Variable(typeof(bool));
			// The call trace counts from the SQL argument, so for (t, sql, desde) the text appears
			// as {0} and desde as {1}, formatted with the descriptors for string and for desde's
			// type.
			p_enumerador.Insertar(new Metodo("MoveNext", MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, typeof(bool), Type.EmptyTypes, p_this => Sentencia.Si(Expr.Igual(Expr.Campo(p_this, p_estado), Expr.Entero(0)),
				Sentencia.Asignacion(v_transaccion, Expr.Campo(p_this, p_campos[0]))
				.Luego(Sentencia.Asignacion(v_sql, Expr.Campo(p_this, p_campos[1])))
				.Luego(Sentencia.Asignacion(v_comando, Expr.Llamada(Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction))))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expr.Entero((int) CommandType.Text)))
				.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), v_sql))
				.Luego(Sentencia.Asignacion(v_coleccionParametros, Expr.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
				.Luego(v_parametros.Skip(1).Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expr.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
					.Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expr.Texto(p_parametro.Parametro.Name)))
					.Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(Expr.Campo(p_this, p_parametro.Campo))))))
				.Luego(Sentencia.Llamada("ConvertNamedParametersToPositionalParameters", typeof(OleDbCommandExtensions), v_comando))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_comando), v_comando))
				.LuegoSi(p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto($">>> {p_nombreFuncion}({p_parametros.Skip(1).Select((p_parametro, p_indice) => p_parametro.IsDefined(typeof(OutAttribute), false) ? p_parametro.Name : string.Format(ObtenerDescriptor(p_tipos, p_parametro.ParameterType).FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)})"), Expr.Array<object>(p_campos.Skip(1).Select(p_campo => Expr.ComoReferencia(Expr.Campo(p_this, p_campo))).ToArray()))))
				.LuegoSi(!p_parametros.Skip(1).Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($">>> {p_nombreFuncion}()")))
				.Luego(Sentencia.Asignacion(v_dataReader, Expr.Llamada(v_comando, "ExecuteReader", typeof(IDbCommand))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_dataReader), v_dataReader))
				.Luego(Sentencia.Asignacion(v_crono, Expr.Llamada("StartNew", typeof(Stopwatch))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => p_propiedad.Name).Aggregate((a, b) => a + "\t" + b))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => new string('-', p_propiedad.Name.Length)).Aggregate((a, b) => a + "\t" + b))))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_estado), Expr.Entero(1))),
				Sentencia.Asignacion(v_comando, Expr.Campo(p_this, p_comando))
				.Luego(Sentencia.Asignacion(v_dataReader, Expr.Campo(p_this, p_dataReader)))
				)
				.Luego(Sentencia.Asignacion(v_resultado, Expr.Llamada(Expr.Campo(p_this, p_dataReader), "Read", typeof(IDataReader))))
				.Luego(Sentencia.Si(Expr.No(v_resultado), Sentencia.Return(Expr.Entero(0))))
				.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto("    " + v_propiedades.Select((p_propiedad, p_indice) => "{" + p_indice + "}").Aggregate((a, b) => a + "\t" + b)),
					Expr.Array<object>(v_propiedades.Select((p_propiedad, p_indice) => Expr.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expr.Entero(p_indice))).ToArray())
				)))
				.Luego(Sentencia.Asignacion(Expr.Campo(p_this, p_current), Expr.Instancia(p_tipoElemento, v_columnas.Select(p_propiedad => Expr.ComoValorNet(Expr.Llamada(v_dataReader, "get_Item", typeof(IDataRecord), Expr.Entero(p_propiedad.Posicion)), p_propiedad.Descriptor)).ToArray())))
				.Luego(Sentencia.Return(Expr.Entero(1)))
			));
		}

		/// <summary>
		/// Emits a method that runs stored procedure p_nombreFuncion inside the transaction given
		/// as the first argument. For a non-void return type, the result is read from a ReturnValue
		/// parameter added before the argument parameters. Arguments marked DeSalida are written
		/// back from their DB parameters after the call.
		/// </summary>
		private static MetodoDinamico CrearMetodoNonQuery(IDictionary<Type, IDescriptorTipo> p_tipos, string p_nombreFuncion, MethodInfo p_metodo, ParameterInfo[] p_parametros)
		{
			var v_transaccion = new ParametroTransaccion();
			// Every argument after the transaction gets a parameter expression, a local for its
			// IDataParameter, and its descriptor. The array keeps Invoke order, which is also the
			// order the DB parameters are added.
			var v_parametros = p_parametros.Skip(1).Select(p_parametro => new
			{
				Parametro = Expr.Parametro(p_parametro),
				ParametroBd = new Variable(typeof(IDataParameter)),
				Descriptor = ObtenerDescriptor(p_tipos, p_parametro.ParameterType)
			}).ToArray();
			// Deferred query over v_parametros. It selects arguments whose expression reports
			// DeSalida; these are copied back and traced after execution.
			var v_parametrosDeSalida = v_parametros.Where(p_parametro => p_parametro.Parametro.DeSalida);

			// These three stay null for void methods. The steps that create, set up and read the
			// return parameter check the same void condition before using them.
			var v_resultado = default(Variable);
			var v_descriptorResultado = default(IDescriptorTipo);
			var v_parametroResultado = default(Variable);
			if (!p_metodo.ReturnType.Equals(typeof(void)))
			{
				v_descriptorResultado = ObtenerDescriptor(p_tipos, p_metodo.ReturnType);
				v_resultado = new Variable(p_metodo.ReturnType);
				v_parametroResultado = new Variable(typeof(IDataParameter));
			}
			// Command, parameter collection and stopwatch are locals of the emitted method, so
			// each invocation gets its own.
			var v_comando = new Variable(typeof(IDbCommand));
			var v_coleccionParametros = new Variable(typeof(IDataParameterCollection));
			// The stopwatch starts after the argument trace and stops after the command is
			// disposed. The elapsed time in the final trace therefore includes parameter setup and
			// disposal.
			var v_crono = new Variable(typeof(Stopwatch));

			// Arguments are traced first, with placeholders counted from the first non-transaction
			// argument and Salida arguments shown by name. Inside the outer try, the command is
			// bound to the transaction and any return parameter is added. Each argument then gets
			// its name, descriptor setup, a direction from ObtenerDireccionParametroBd and, only
			// when DeEntrada, a value. An ExecuteNonQuery failure is traced and rethrown; the
			// outer catch disposes the command and rethrows. On success, outputs and result pass
			// through ComoValorNet, then disposal, stopping and timed tracing follow.
			return new MetodoDinamico(p_metodo, p_this => Sentencia.Nop()
				.LuegoSi(v_parametros.Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto($">>> {p_nombreFuncion}({v_parametros.Select((p_parametro, p_indice) => p_parametro.Parametro.Direccion == Direccion.Salida ? p_parametro.Parametro.Nombre : string.Format(p_parametro.Descriptor.FormatoLiteral, "{" + p_indice + "}")).Aggregate((a, b) => a + ", " + b)})"), Expr.Array<object>(v_parametros.Select(p_parametro => p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro)).ToArray()))))
				.LuegoSi(!v_parametros.Any(), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($">>> {p_nombreFuncion}()")))
				.Luego(Sentencia.Asignacion(v_crono, Expr.Llamada("StartNew", typeof(Stopwatch))))
				.Luego(Sentencia.Asignacion(v_comando, Expr.Llamada(Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)), "CreateCommand", typeof(IDbConnection))))
				.Luego(Sentencia.Try(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Connection", typeof(IDbCommand)), Expr.Propiedad(v_transaccion, "Connection", typeof(IDbTransaction)))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "Transaction", typeof(IDbCommand)), v_transaccion))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandType", typeof(IDbCommand)), Expr.Entero((int) CommandType.StoredProcedure)))
					.Luego(Sentencia.Asignacion(Expr.Propiedad(v_comando, "CommandText", typeof(IDbCommand)), Expr.Texto(p_nombreFuncion)))
					.Luego(Sentencia.Asignacion(v_coleccionParametros, Expr.Propiedad(v_comando, "Parameters", typeof(IDbCommand))))
					.LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Asignacion(v_parametroResultado, Expr.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
						.Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), v_parametroResultado))
						.Luego(v_descriptorResultado.InicializacionParametroBd(v_parametroResultado, p_metodo.ReturnParameter))
						.Luego(Sentencia.Asignacion(Expr.Propiedad(v_parametroResultado, "Direction", typeof(IDataParameter)), Expr.Entero((int) ParameterDirection.ReturnValue))))
					.Luego(v_parametros.Select(p_parametro => Sentencia.Asignacion(p_parametro.ParametroBd, Expr.Llamada(v_comando, "CreateParameter", typeof(IDbCommand)))
						.Luego(Sentencia.Llamada(v_coleccionParametros, "Add", typeof(IList), p_parametro.ParametroBd))
						.Luego(Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "ParameterName", typeof(IDataParameter)), Expr.Texto(p_parametro.Parametro.Nombre)))
						.Luego(p_parametro.Descriptor.InicializacionParametroBd(p_parametro.ParametroBd, p_parametro.Parametro))
						.Luego(Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "Direction", typeof(IDataParameter)), Expr.Entero((int) ObtenerDireccionParametroBd(p_parametro.Parametro))))
						.LuegoSi(p_parametro.Parametro.DeEntrada, () => Sentencia.Asignacion(Expr.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor.ComoValorBd(p_parametro.Parametro)))))
					.Luego(Sentencia.Try(Sentencia.Llamada(v_comando, "ExecuteNonQuery", typeof(IDbCommand)), Sentencia.Catch<Exception>(p_excepcion => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Texto($"Error {{0}} al ejecutar {p_nombreFuncion}:\n{{1}}\n{{2}}"), Expr.Llamada(p_excepcion, "GetType", typeof(object)), Expr.Propiedad(p_excepcion, "Message", typeof(Exception)), Expr.Propiedad(p_excepcion, "StackTrace", typeof(Exception))))
						.Luego(Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Texto($"!!! {p_nombreFuncion}()")))
						.Luego(Sentencia.Rethrow()))))
					.Luego(v_parametrosDeSalida.Select(p_parametro => Sentencia.Asignacion(p_parametro.Parametro, Expr.ComoValorNet(Expr.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor))))
					.LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Asignacion(v_resultado, Expr.ComoValorNet(Expr.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)))
					.Luego(Sentencia.Catch<Exception>(p_excepcion => Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable)).Luego(Sentencia.Asignacion(v_comando, Expr.Nulo)).Luego(Sentencia.Rethrow())))))
				.Luego(Sentencia.Llamada(v_comando, "Dispose", typeof(IDisposable)))
				.Luego(Sentencia.Asignacion(v_comando, Expr.Nulo))
				.Luego(Sentencia.Llamada(v_crono, "Stop", typeof(Stopwatch)))
				.Luego(v_parametrosDeSalida.Select(p_parametro => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto($"    {p_parametro.Parametro.Nombre} = {string.Format(p_parametro.Descriptor.FormatoLiteral, "{0}")}"), Expr.Array<object>(Expr.ComoReferencia(Expr.ComoValorNet(Expr.Propiedad(p_parametro.ParametroBd, "Value", typeof(IDataParameter)), p_parametro.Descriptor)))))))
				.LuegoSi(!p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Propiedad("InvariantCulture", typeof(CultureInfo)), Expr.Texto($"<<< {p_nombreFuncion}() = {string.Format(v_descriptorResultado.FormatoLiteral, "{0}")}   // Tiempo transcurrido: {{1}}"), Expr.Array<object>(Expr.ComoReferencia(Expr.ComoValorNet(Expr.Propiedad(v_parametroResultado, "Value", typeof(IDataParameter)), v_descriptorResultado)), Expr.ComoReferencia(Expr.Propiedad(v_crono, "Elapsed", typeof(Stopwatch)))))))
				.LuegoSi(p_metodo.ReturnType.Equals(typeof(void)), () => Sentencia.Llamada("WriteLine", typeof(Trace), Expr.Llamada("Format", typeof(string), Expr.Texto($"<<< {p_nombreFuncion}()   // Tiempo transcurrido: {{0}}"), Expr.ComoReferencia(Expr.Propiedad(v_crono, "Elapsed", typeof(Stopwatch))))))
				.Luego(Sentencia.Return(v_resultado)));
		}

		/// <summary>
		/// Maps Direccion to ADO.NET: Entrada to Input and Salida to Output. Both flags together,
		/// or any other value, give InputOutput, so such an argument is sent and also read back.
		/// </summary>
		private static ParameterDirection ObtenerDireccionParametroBd(IParametro p_parametro)
		{
			switch (p_parametro.Direccion)
			{
				case Direccion.Entrada:
					return ParameterDirection.Input;
				case Direccion.Salida:
					return ParameterDirection.Output;
				case Direccion.Entrada | Direccion.Salida:
				default:
					return ParameterDirection.InputOutput;
			}
		}
	}
}
