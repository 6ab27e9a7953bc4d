/*
 * Turns interface-shaped delegate types into working database call delegates. ObjectDriver maps
 * each supported CLR type, nullable or not, to a descriptor. It hands that table to two factories:
 * one builds delegates that call stored procedures, the other builds delegates that run SQL. The
 * builder classes below wrap System.Reflection.Emit. Ensamblado holds Modulo instances, which hold
 * Tipo instances, which hold constructors, properties and methods. Fields are defined as soon as
 * they are created, but every other member waits until Generar runs, and CreateType comes last.
 * MetodoDinamico builds a standalone DynamicMethod instead, and its body gets no instance
 * reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Dalrazo.Bd.Expresiones;
using Dalrazo.Bd.Msdaora.Descriptores;
using Dalrazo.Bd.OleDb;
using Dalrazo.Bd.OleDb.Descriptores;
using Dalrazo.Bd.Sentencias;
namespace Dalrazo.Bd
{
	/// <summary>
	/// Entry point: builds the two delegate factories once, in the constructor, and reuses them for
	/// every Crear or CrearSql call.
	/// </summary>
	public class ObjectDriver
	{
		//// Atributos
		private Func<Type, Delegate> factoria;
		/// <summary>
		/// Factory for SQL delegates, built from the same descriptor table as factoria.
		/// </summary>
		private Func<Type, Delegate> factoriaSql;
		/// <summary>
		/// Each type is registered with Add, which throws on a duplicate key, so each key appears
		/// once. Only one of the two string descriptors is ever added.
		/// </summary>
		public ObjectDriver(string p_tipoConexion) {
			var tipos = new Dictionary<Type, IDescriptorTipo>();
			tipos.Add(typeof(bool), new DescriptorBoolean());
			tipos.Add(typeof(bool?), new DescriptorBooleanNulable());
			tipos.Add(typeof(DateTime), new DescriptorDateTime());
			tipos.Add(typeof(DateTime?), new DescriptorDateTimeNulable());
			tipos.Add(typeof(decimal), new DescriptorDecimal());
			tipos.Add(typeof(decimal?), new DescriptorDecimalNulable());
			tipos.Add(typeof(double), new DescriptorDouble());
			tipos.Add(typeof(double?), new DescriptorDoubleNulable());
			tipos.Add(typeof(short), new DescriptorInt16());
			tipos.Add(typeof(short?), new DescriptorInt16Nulable());
			tipos.Add(typeof(int), new DescriptorInt32());
			tipos.Add(typeof(int?), new DescriptorInt32Nulable());
			tipos.Add(typeof(long), new DescriptorInt64());
			tipos.Add(typeof(long?), new DescriptorInt64Nulable());
			tipos.Add(typeof(float), new DescriptorSingle());
			tipos.Add(typeof(float?), new DescriptorSingleNulable());
			tipos.Add(typeof(ushort), new DescriptorUInt16());
			tipos.Add(typeof(ushort?), new DescriptorUInt16Nulable());
			tipos.Add(typeof(uint), new DescriptorUInt32());
			tipos.Add(typeof(uint?), new DescriptorUInt32Nulable());
			tipos.Add(typeof(ulong), new DescriptorUInt64());
			tipos.Add(typeof(ulong?), new DescriptorUInt64Nulable());
			// The match is a case-insensitive substring search anywhere in the connection text.
			// For example, "Provider=msdaora;Data Source=x" gets DescriptorMsdaoraString, and any
			// text without that word gets DescriptorString.
			if (p_tipoConexion.IndexOf("MSDAORA", StringComparison.OrdinalIgnoreCase) >= 0)
				tipos.Add(typeof(string), new DescriptorMsdaoraString());
			else
				tipos.Add(typeof(string), new DescriptorString());
			// Both factories receive the same table instance and the same connection text.
			this.factoria = FactoriaMetodosOleDb.CrearFactoria(tipos, p_tipoConexion);
			this.factoriaSql = FactoriaMetodosOleDb.CrearFactoriaSql(tipos, p_tipoConexion);
		}
		//// Funciones públicas
		public T Crear<T>() { // Delegado que llama a un procedimiento almacenado.
			// The cast through object lets a Delegate be converted to the generic T. If T is not
			// the delegate type the factory produced, this cast throws InvalidCastException, and
			// that exception is not wrapped because the cast sits outside Generar's try.
			return (T)(object)this.Generar(this.factoria, typeof(T));
		}
		public T CrearSql<T>() { // Delegado que ejecuta el SQL que recibe.
			return (T)(object)this.Generar(this.factoriaSql, typeof(T));
		}
		//// Funciones privadas
		private Delegate Generar(Func<Type, Delegate> p_factoria, Type p_tipoDelegado) {
			// Any failure inside the factory is rethrown as DalrazoException. It keeps the
			// original message, records the delegate type's short Name as Funcion, and keeps the
			// original exception as the inner exception.
			try {
				return p_factoria(p_tipoDelegado);
			} catch (Exception e) {
				throw new DalrazoException(e.Message, p_tipoDelegado.Name, e);
			}
		}
	}
	/// <summary>
	/// Adapts any ICustomAttributeProvider, such as a ParameterInfo, to IDecorable so descriptors
	/// can read attributes without caring about their source.
	/// </summary>
	internal class FachadaICustomAttributeProvider
		:IDecorable
	{
		private ICustomAttributeProvider atributos;
		public FachadaICustomAttributeProvider(ICustomAttributeProvider p_atributos) {
			this.atributos = p_atributos;
		}
		public T ObtenerAtributo<T>() {
			// Inherited attributes are ignored. With no match the result is null; with two or more
			// matches SingleOrDefault throws InvalidOperationException.
			var decorador = this.atributos.GetCustomAttributes(typeof(T), false).SingleOrDefault();
			return (T)decorador;
		}
	}
	/// <summary>
	/// Wraps one field of a type being built; unlike the other members, the field is defined on the
	/// TypeBuilder right away rather than in Tipo.Generar.
	/// </summary>
	internal class Campo
	{
		public FieldBuilder builder;
		//// Atributos
		private Tipo tipo;
		//// Propiedades
		public string Nombre { // Nombre del campo.
			get;
			private set;
		}
		private Type tipoCampo;
		private FieldAttributes atributos;
		
		public Type Tipo { // Tipo del campo.
			get {
				return this.tipoCampo;
			}
		}
		public Campo(Tipo p_tipo, string p_nombre, Type p_tipoCampo, FieldAttributes p_atributos) {
			// Defining the field during construction means its FieldBuilder is available for
			// constructor and method bodies that are emitted later.
			this.builder = p_tipo.builder.DefineField(p_nombre, p_tipoCampo, p_atributos);
			this.tipo = p_tipo;
			this.Nombre = p_nombre;
			this.tipoCampo = p_tipoCampo;
			this.atributos = p_atributos;
		}
	}
	/// <summary>
	/// Holds a constructor's signature and body recipe; nothing is defined on the type until
	/// Generar is called.
	/// </summary>
	internal class Constructor
	{
		public ConstructorBuilder builder;
		private MethodAttributes atributos;
		private CallingConventions convencionLlamada;
		
		//// Propiedades
		public Type Resultado { // Tipo de resultado del constructor.
			get;
			set;
		}
		public Type[] Parametros { // Tipos de los parámetros del constructor.
			get;
			private set;
		}
		private Func<This, ISentencia> cuerpo;

		public Constructor(MethodAttributes p_atributos, CallingConventions p_convencionLlamada, Type p_resultado, Type[] p_parametros, Func<This, ISentencia> p_cuerpo) {
			// Inicializar atributos.
			this.atributos = p_atributos;
			this.convencionLlamada = p_convencionLlamada;
			// Inicializar propiedades.
			this.Resultado = p_resultado;
			this.Parametros = p_parametros;
			this.cuerpo = p_cuerpo;
		}
		/// <summary>
		/// Defines the constructor from atributos, convencionLlamada and Parametros. Resultado is
		/// not passed here. The body is then built and written out in one step.
		/// </summary>
		public ConstructorBuilder Generar(TypeBuilder p_tipo) {
			this.builder = p_tipo.DefineConstructor(this.atributos, this.convencionLlamada, this.Parametros);
			var codigo = this.builder.GetILGenerator();
			// The body builder receives an expression for the instance of the type under
			// construction, so its statements can refer to the object being built.
			var thiz = Expresion.This(p_tipo);
			this.cuerpo(thiz).Generar(codigo);
			return this.builder;
		}
	}
	internal static class DescriptorTipo
	{
		/// <summary>
		/// Extension overload: wraps the raw attribute provider in the facade and forwards to the
		/// IDecorable overload of the same descriptor.
		/// </summary>
		public static ISentencia InicializacionParametroBd(this IDescriptorTipo p_descriptor, Variable p_parametroBd, ICustomAttributeProvider p_atributos) {
			return p_descriptor.InicializacionParametroBd(p_parametroBd, new FachadaICustomAttributeProvider(p_atributos));
		}
	}
	internal class DescriptorTipoNumerico
	{
		/// <summary>
		/// Builds the statements that set up a numeric parameter. DbType is always assigned, as the
		/// integer value of the enum. When a SizeAttribute is present, Precision and Scale are
		/// appended in that order.
		/// </summary>
		public static ISentencia InicializacionParametroBd(Variable p_parametroBd, IDecorable p_decorable, DbType p_dbType) {
			var resultado = Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "DbType", typeof(IDataParameter)), Expresion.Entero((int)p_dbType));
			// With precision 10 and scale 2, the result is three chained assignments: DbType, then
			// Precision = 10, then Scale = 2. Without the attribute it is only the DbType
			// assignment.
			var size = p_decorable.ObtenerAtributo<SizeAttribute>();
			if (size != null) {
				resultado = resultado.Luego(
					Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "Precision", typeof(IDbDataParameter)), Expresion.Entero(size.NumericPrecision)))
					.Luego(Sentencia.Asignacion(Expresion.Propiedad(p_parametroBd, "Scale", typeof(IDbDataParameter)), Expresion.Entero(size.NumericScale))
				);
			}
			return resultado;
		}
	}
	/// <summary>
	/// Shortcut factories for the expressions that convert between a database value and T? in each
	/// direction.
	/// </summary>
	internal static class DescriptorNulable<T>
		where T : struct
	{
		public static IExpresion Convertir(IExpresion p_valorBd, MethodInfo p_metodoConversion) {
			return new ValorBdANullable<T>(p_valorBd, p_metodoConversion);
		}
		public static IExpresion ConvertirBd(IDireccionable p_valor) {
			return new ValorNullableABd<T>(p_valor);
		}
	}
	internal class Ensamblado
	{
		public AssemblyBuilder builder;
		//// Atributos
		private string nombre;
		private AssemblyBuilderAccess acceso;
		private List<Modulo> modulos;
		public Ensamblado(string p_nombre, AssemblyBuilderAccess p_acceso) {
			var nombreEnsamblado = new AssemblyName();
			nombreEnsamblado.Name = p_nombre;
			nombreEnsamblado.Version = new Version(1, 0, 0, 0);
			this.builder = AssemblyBuilder.DefineDynamicAssembly(nombreEnsamblado, p_acceso);
			this.nombre = p_nombre;
			this.acceso = p_acceso;
			this.modulos = new List<Modulo>();
		}
		//// Funciones públicas
		public Modulo DefinirModulo(string p_nombre) {
			var modulo = new Modulo(this, p_nombre);
			this.modulos.Add(modulo);
			return modulo;
		}
		/// <summary>
		/// Generates modules in the order they were defined, and each module generates its own
		/// types.
		/// </summary>
		public void Generar() {
			foreach (var modulo in this.modulos)
				modulo.Generar();
		}
	}
	public static class EnumerableHelper
	{
		/// <summary>
		/// Arguments are checked here, outside the iterator, so a null argument throws at the call
		/// rather than at the first enumeration.
		/// </summary>
		public static IEnumerable<TResult> Zip<TFirst, TSecond, TResult>(this IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector) {
			if (first == null)
				throw new ArgumentNullException("first");
			if (second == null)
				throw new ArgumentNullException("second");
			if (resultSelector == null)
				throw new ArgumentNullException("resultSelector");
			return ZipIterator<TFirst, TSecond, TResult>(first, second, resultSelector);
		}
		private static IEnumerable<TResult> ZipIterator<TFirst, TSecond, TResult>(IEnumerable<TFirst> first, IEnumerable<TSecond> second, Func<TFirst, TSecond, TResult> resultSelector) {
			// Stops as soon as either sequence runs out. For example, [1, 2, 3] zipped with ["a",
			// "b"] yields two results, and the first enumerator is advanced once more before the
			// loop ends.
			using (var e1 = first.GetEnumerator())
			using (var e2 = second.GetEnumerator())
				while (e1.MoveNext() && e2.MoveNext()) {
					yield return resultSelector(e1.Current, e2.Current);
				}
		}
	}
	/// <summary>
	/// Builds a standalone DynamicMethod whose signature copies a given MethodInfo. It also exposes
	/// that method's attributes through IDecorable, with the same single-or-null rule as the
	/// facade.
	/// </summary>
	internal class MetodoDinamico
		:IDecorable
	{
		private MethodInfo info;
		private Func<This, ISentencia> cuerpo;
		public MetodoDinamico(MethodInfo p_info, Func<This, ISentencia> p_cuerpo) {
			this.info = p_info;
			this.cuerpo = p_cuerpo;
		}
		public T ObtenerAtributo<T>() {
			var decorador = this.info.GetCustomAttributes(typeof(T), false).SingleOrDefault();
			return (T)decorador;
		}
		public DynamicMethod Generar() {
			var parametros = this.info.GetParameters().Select(p_info => p_info.ParameterType).ToArray();
			// The return type and parameter types come from the MethodInfo, and MetodoDinamico is
			// the owning type. The final false argument keeps the method's normal visibility
			// checks.
			var builder = new DynamicMethod(this.info.Name, this.info.ReturnType, parametros, typeof(MetodoDinamico), false);
			var codigo = builder.GetILGenerator();
			// Passes null for the instance expression because a DynamicMethod has no containing
			// type being built, so the body must not refer to an instance.
			this.cuerpo(null).Generar(codigo);
			return builder;
		}
		/// <summary>
		/// The delegate type must match the copied signature, otherwise CreateDelegate throws.
		/// </summary>
		public Delegate GenerarDelegado(Type p_tipo) {
			return this.Generar().CreateDelegate(p_tipo);
		}
	}
	/// <summary>
	/// Holds a method's name, attributes, signature and body recipe until Generar defines it on a
	/// TypeBuilder.
	/// </summary>
	internal class Metodo
		:IMetodo
	{
		private string nombre;
		private MethodAttributes atributos;
		public Type Resultado { // Tipo de resultado del método.
			get;
			private set;
		}
		public Type[] Parametros { // Tipos de los parámetros del método.
			get;
			private set;
		}
		private Func<This, ISentencia> cuerpo;

		public Metodo(string p_nombre, MethodAttributes p_atributos, Type p_resultado, Type[] p_parametros, Func<This, ISentencia> p_cuerpo) {
			// Inicializar atributos.
			this.nombre = p_nombre;
			this.atributos = p_atributos;
			// Inicializar propiedades.
			this.Resultado = p_resultado;
			this.Parametros = p_parametros;
			this.cuerpo = p_cuerpo;
		}
		/// <summary>
		/// Defines the method, then emits its body with an instance expression for the type under
		/// construction. The returned MethodBuilder lets callers bind it as an override or a
		/// property getter.
		/// </summary>
		public MethodBuilder Generar(TypeBuilder p_tipo) {
			var builder = p_tipo.DefineMethod(this.nombre, this.atributos, this.Resultado, this.Parametros);
			var codigo = builder.GetILGenerator();
			var thiz = Expresion.This(p_tipo);
			this.cuerpo(thiz).Generar(codigo);
			return builder;
		}
		/// <summary>
		/// Pairs this method with an interface or base method, so it is generated as that method's
		/// implementation.
		/// </summary>
		public MetodoSobrecargado Sobrecarga(MethodInfo p_info) {
			return new MetodoSobrecargado(p_info, this);
		}
	}
	/// <summary>
	/// Decorator over Metodo: it reports the same signature and generates the same method, then
	/// records it as the implementation of methodInfo.
	/// </summary>
	internal class MetodoSobrecargado
		:IMetodo
	{
		private MethodInfo methodInfo;
		private IMetodo metodo;
		public Type Resultado { // Tipo de resultado del método.
			get {
				return this.metodo.Resultado;
			}
		}
		public Type[] Parametros { // Tipos de los parámetros del método.
			get {
				return this.metodo.Parametros;
			}
		}
		public MetodoSobrecargado(MethodInfo p_info, Metodo p_metodo) {
			this.methodInfo = p_info;
			this.metodo = p_metodo;
		}
		public MethodBuilder Generar(TypeBuilder p_tipo) {
			var builder = this.metodo.Generar(p_tipo);
			// The override mapping must come after the method is defined, because it needs the
			// MethodBuilder that Generar returns.
			p_tipo.DefineMethodOverride(builder, this.methodInfo);
			return builder;
		}
	}
	/// <summary>
	/// Owns one dynamic module and the types defined in it; the ModuleBuilder is created as soon as
	/// this object is.
	/// </summary>
	internal class Modulo
	{
		public ModuleBuilder builder;
		//// Atributos
		private Ensamblado ensamblado;
		private string nombre;
		private List<Tipo> tipos;
		public Modulo(Ensamblado p_ensamblado, string p_nombre) {
			this.builder = p_ensamblado.builder.DefineDynamicModule(p_nombre);
			this.ensamblado = p_ensamblado;
			this.nombre = p_nombre;
			this.tipos = new List<Tipo>();
		}
		//// Funciones públicas
		public Tipo DefinirTipo(string p_nombre, TypeAttributes p_atributos, Type p_padre, Type[] p_interfaces, Action<Type> p_callback) {
			var tipo = new Tipo(this, p_nombre, p_atributos, p_padre, p_interfaces, p_callback);
			this.tipos.Add(tipo);
			return tipo;
		}
		public void Generar() {
			// Count() is read on every pass and items are read by index, so a type added to this
			// module during the loop, for example from a callback, is generated too.
			for (var i = 0; i < this.tipos.Count(); i++) {
				var tipo = this.tipos[i];
				tipo.Generar();
			}
		}
	}
	/// <summary>
	/// Read-only property. Its type and index parameters come from the getter's signature, and only
	/// a get accessor is attached.
	/// </summary>
	internal class Propiedad
	{
		//// Atributos
		private string nombre;
		private System.Reflection.PropertyAttributes atributos;
		private IMetodo metodoGet;

		public Propiedad(string p_nombre, System.Reflection.PropertyAttributes p_atributos, IMetodo p_metodoGet) {
			// Inicializar atributos.
			this.nombre = p_nombre;
			this.atributos = p_atributos;
			this.metodoGet = p_metodoGet;
		}
		public void Generar(TypeBuilder p_tipo) {
			// The property is defined before its getter is generated, then the getter's
			// MethodBuilder is attached with SetGetMethod.
			var builder = p_tipo.DefineProperty(this.nombre, this.atributos, this.metodoGet.Resultado, this.metodoGet.Parametros);
			var metodoGetBuilder = this.metodoGet.Generar(p_tipo);
			builder.SetGetMethod(metodoGetBuilder);
		}
	}
	/// <summary>
	/// Collects the members of one type under construction. DefineType runs immediately, but
	/// constructors, properties and methods are only emitted in Generar.
	/// </summary>
	internal class Tipo
	{
		public TypeBuilder builder;
		//// Atributos
		private Modulo modulo;
		private string nombre;
		private TypeAttributes atributos;
		private Type padre;
		private Type[] interfaces;
		private List<Campo> campos;
		private List<Constructor> constructores;
		private List<Propiedad> propiedades;
		private List<IMetodo> metodos;
		private Action<Type> callback;

		public Tipo(Modulo p_modulo, string p_nombre, TypeAttributes p_atributos, Type p_padre, Type[] p_interfaces, Action<Type> p_callback) {
			this.builder = p_modulo.builder.DefineType(p_nombre, p_atributos, p_padre, p_interfaces);
			// Inicializar atributos.
			this.modulo = p_modulo;
			this.nombre = p_nombre;
			this.atributos = p_atributos;
			this.padre = p_padre;
			this.interfaces = p_interfaces;
			this.campos = new List<Campo>();
			this.constructores = new List<Constructor>();
			this.propiedades = new List<Propiedad>();
			this.metodos = new List<IMetodo>();
			this.callback = p_callback;
		}
		public Campo DefinirCampo(string p_nombre, Type p_tipoCampo, FieldAttributes p_atributos) {
			var campo = new Campo(this, p_nombre, p_tipoCampo, p_atributos);
			this.campos.Add(campo);
			return campo;
		}
		/// <summary>
		/// Emits constructors, then properties, then methods, and creates the type last. CreateType
		/// seals the TypeBuilder, so every Insertar call has to happen before this.
		/// </summary>
		public void Generar() {
			foreach (var constructor in this.constructores)
				constructor.Generar(this.builder);
			foreach (var propiedad in this.propiedades)
				propiedad.Generar(this.builder);
			foreach (var metodo in this.metodos)
				metodo.Generar(this.builder);

			// When a callback is given it receives the finished runtime Type; otherwise the
			// created type is not passed anywhere from here.
			if (this.callback == null) {
				this.builder.CreateType();
			} else {
				this.callback(this.builder.CreateType());
			}
		}
		/// <summary>
		/// Insertar only queues the member; nothing is defined until Generar.
		/// </summary>
		public void Insertar(Constructor p_constructor) {
			this.constructores.Add(p_constructor);
		}
		public void Insertar(Propiedad p_propiedad) {
			this.propiedades.Add(p_propiedad);
		}
		public void Insertar(IEnumerable<Propiedad> p_propiedades) {
			this.propiedades.AddRange(p_propiedades);
		}
		public void Insertar(IMetodo p_metodo) {
			this.metodos.Add(p_metodo);
		}
	}
}
