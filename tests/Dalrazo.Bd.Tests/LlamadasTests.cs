/*
 * Checks delegates built with Crear that call stored functions and procedures. The tests cover
 * return values, ref and out arguments, nullable values in both directions, size attributes on
 * parameters, a provider string that changes how text is sent, and failures. Traza captures the
 * lines the calls write with Trace: '>>>' before the call, '<<<' with the result, and '!!!' after
 * an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

namespace Dalrazo.Bd.Tests
{
	/// <summary>
	/// Nombre names the database function, since the delegate's own name differs from it.
	/// </summary>
	[Nombre("sumar_ent")]
	public delegate int Sumar(IDbTransaction p_transaccion, int p_a, int p_b);

	/// <summary>
	/// The parameters follow the procedure: factor is IN, valor is INOUT and becomes ref, and
	/// anterior is OUT and becomes out.
	/// </summary>
	public delegate void Escalar(IDbTransaction p_transaccion, int p_factor, ref int p_valor, out int p_anterior);

	public delegate void Copiar(IDbTransaction p_transaccion, int? p_entero, out int? p_copia, out DateTime? p_fecha);

	public delegate int? Longitud(IDbTransaction p_transaccion, string p_texto);

	/// <summary>
	/// The size attributes match the declarations of the routines they call.
	/// </summary>
	[Nombre("longitud")]
	public delegate int? LongitudAcotada(IDbTransaction p_transaccion, [VARCHAR2(40)] string p_texto);

	[Nombre("sumar_ent")]
	public delegate int SumarAcotado(IDbTransaction p_transaccion, [NUMBER(4)] int p_a, [NUMBER(4)] int p_b);

	public interface ITexto
	{
		string Texto { get; }
	}

	public delegate IEnumerable<ITexto> ConsultarTexto(IDbTransaction p_transaccion, string p_sql, string p_texto);

	public delegate void Fallar(IDbTransaction p_transaccion);

	public class LlamadasTests
	{
		private readonly ObjectDriver driver = new ObjectDriver("MySql.Data");

		[Fact]
		public void FuncionConNombreDevuelveSuValorYLoTraza()
		{
			var sumar = this.driver.Crear<Sumar>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			using (var traza = new Traza())
			{
				// 2 + 3 gives 5; the trace shows the call with its arguments and the returned
				// value.
				Assert.Equal(5, sumar(transaccion, 2, 3));
				Assert.Contains(">>> sumar_ent(2, 3)", traza.ToString());
				Assert.Contains("<<< sumar_ent() = 5", traza.ToString());
			}
		}

		[Fact]
		public void ProcedimientoDevuelveArgumentosRefYOut()
		{
			var escalar = this.driver.Crear<Escalar>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				var valor = 7;
				int anterior;
				// With valor 7 and factor 3, the procedure sets valor to 21 and anterior to 7.
				escalar(transaccion, 3, ref valor, out anterior);
				Assert.Equal(21, valor);
				Assert.Equal(7, anterior);
			}
		}

		[Fact]
		public void NulablesViajanComoNullEnAmbosSentidos()
		{
			var copiar = this.driver.Crear<Copiar>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				int? copia;
				DateTime? fecha;
				// A null argument reaches the procedure as NULL, and both NULL outputs come back
				// as nullables without a value.
				copiar(transaccion, null, out copia, out fecha);
				Assert.Null(copia);
				Assert.Null(fecha);
				// 0 is a value, not a missing one, so both outputs come back set.
				copiar(transaccion, 0, out copia, out fecha);
				Assert.Equal(0, copia);
				Assert.Equal(new DateTime(2024, 2, 29, 10, 20, 30), fecha);
			}
		}

		[Fact]
		public void ParametrosConAtributoDeTamanoLleganALaRutina()
		{
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				Assert.Equal(4, this.driver.Crear<LongitudAcotada>()(transaccion, "hola"));
				Assert.Equal(5, this.driver.Crear<SumarAcotado>()(transaccion, 2, 3));
			}
		}

		[Fact]
		public void ConexionMsdaoraEnviaTextosComoObject()
		{
			// ObjectDriver is built from a provider string that makes text parameters travel typed
			// as Object, yet it runs against the same MySQL connection.
			var msdaora = new ObjectDriver("Provider=MSDAORA.1");
			var longitud = msdaora.Crear<Longitud>();
			var consultar = msdaora.CrearSql<ConsultarTexto>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				// MySql.Data envía un DbType.Object como binario.
				Assert.Equal("binary", consultar(transaccion, "SELECT CHARSET(@p_texto)", "hola").Single().Texto);
				Assert.Equal(4, longitud(transaccion, "hola"));
				// A null string reaches the function as NULL, and its NULL result becomes an int?
				// without a value.
				Assert.Null(longitud(transaccion, null));
			}
		}

		[Fact]
		public void RutinaQueFallaTrazaYRelanzaLaExcepcion()
		{
			var fallar = this.driver.Crear<Fallar>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			using (var traza = new Traza())
			{
				// The message set by SIGNAL arrives unchanged, and the exception is rethrown with
				// its original type.
				var excepcion = Assert.Throws<MySqlException>(() => fallar(transaccion));
				Assert.Equal("fallo provocado", excepcion.Message);
				Assert.Contains(">>> Fallar()", traza.ToString());
				Assert.Contains("Error MySql.Data.MySqlClient.MySqlException al ejecutar Fallar", traza.ToString());
				Assert.Contains("!!! Fallar()", traza.ToString());
			}
		}
	}
}
