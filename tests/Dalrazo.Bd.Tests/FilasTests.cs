/*
 * Checks delegates built by ObjectDriver that return rows as an IEnumerable of interfaces whose
 * properties are filled from the result columns. Crear calls a stored routine, while CrearSql runs
 * the SQL text passed as the string argument after the transaction. The tests cover the conversion
 * of each column type, NULL becoming null, named arguments, the enumerator's unsupported members,
 * and delegate shapes that CrearSql rejects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace Dalrazo.Bd.Tests
{
	/// <summary>
	/// One property per column selected by LeerTipos, in the same order and with the same letters.
	/// </summary>
	public interface ITipos
	{
		bool B { get; }
		DateTime F { get; }
		decimal D { get; }
		double R { get; }
		short S { get; }
		int I { get; }
		long L { get; }
		float G { get; }
		ushort Us { get; }
		uint Ui { get; }
		ulong Ul { get; }
		string T { get; }
		int N { get; }
	}

	/// <summary>
	/// The query in FilaConNullDaPropiedadesNulas gives its columns no aliases matching these
	/// names.
	/// </summary>
	public interface INulos
	{
		int? Entero { get; }
		DateTime? Fecha { get; }
		string Texto { get; }
	}

	public interface IPar
	{
		int Valor { get; }
	}

	public delegate IEnumerable<ITipos> LeerTipos(IDbTransaction p_transaccion, int p_incremento);

	public delegate IEnumerable<INulos> ConsultarNulos(IDbTransaction p_transaccion, string p_sql);

	public delegate IEnumerable<IPar> ConsultarEntre(IDbTransaction p_transaccion, string p_sql, int p_hasta, int p_desde);

	/// <summary>
	/// Has no string argument to carry the SQL text; CrearSql rejects it with an
	/// InvalidOperationException as the cause.
	/// </summary>
	public delegate IEnumerable<IPar> SinSql(IDbTransaction p_transaccion);

	/// <summary>
	/// Returns int instead of rows; CrearSql rejects it with a NotSupportedException as the cause.
	/// </summary>
	public delegate int SinFilas(IDbTransaction p_transaccion, string p_sql);

	public class FilasTests
	{
		private readonly ObjectDriver driver = new ObjectDriver("MySql.Data");

		[Fact]
		public void ProcedimientoDevuelveFilasTipadasYCadaRecorridoLoEjecuta()
		{
			var leerTipos = this.driver.Crear<LeerTipos>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				// Each run of the procedure adds the increment, here 1, to contador, and the row
				// reports the new value as N.
				var filas = leerTipos(transaccion, 1);
				var fila = filas.Single();
				Assert.True(fila.B);
				Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 6), fila.F);
				Assert.Equal(1234.567m, fila.D);
				Assert.Equal(0.25, fila.R);
				Assert.Equal((short)-7, fila.S);
				Assert.Equal(123456, fila.I);
				Assert.Equal(9000000000L, fila.L);
				Assert.Equal(1.5f, fila.G);
				Assert.Equal((ushort)65000, fila.Us);
				Assert.Equal(4000000000u, fila.Ui);
				Assert.Equal(18000000000000000000ul, fila.Ul);
				Assert.Equal("texto", fila.T);
				// Enumerating filas a second time runs the procedure again, so the second row's N
				// is one more than the first.
				Assert.Equal(fila.N + 1, filas.Single().N);
			}
		}

		[Fact]
		public void FilaConNullDaPropiedadesNulas()
		{
			var consultar = this.driver.CrearSql<ConsultarNulos>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				var fila = consultar(transaccion, "SELECT CAST(NULL AS SIGNED), CAST(NULL AS DATETIME), CAST(NULL AS CHAR)").Single();
				Assert.Null(fila.Entero);
				Assert.Null(fila.Fecha);
				Assert.Null(fila.Texto);
			}
		}

		[Fact]
		public void SqlConArgumentosConNombreDevuelveFilas()
		{
			var consultar = this.driver.CrearSql<ConsultarEntre>();
			using (var conexion = BaseDeDatos.Abrir())
			using (var transaccion = conexion.BeginTransaction())
			{
				// With p_hasta 5 and p_desde 3, the filter keeps 3, 4 and 5.
				var filas = consultar(transaccion, "SELECT seq FROM seq_1_to_9 WHERE seq >= @p_desde AND seq <= @p_hasta", 5, 3);
				Assert.Equal(new[] { 3, 4, 5 }, filas.Select(p_fila => p_fila.Valor));
			}
		}

		[Fact]
		public void EnumeradorNoAdmiteResetNiRecorridoNoGenerico()
		{
			var consultar = this.driver.CrearSql<ConsultarEntre>();
			// No connection is opened; the checks only reach GetEnumerator and Reset.
			var filas = consultar(null, "SELECT 1", 0, 0);
			Assert.Throws<NotSupportedException>(() => filas.GetEnumerator().Reset());
			Assert.Throws<NotSupportedException>(() => ((IEnumerable)filas).GetEnumerator());
		}

		[Fact]
		public void DelegadoSqlQueLaFactoriaRechazaDaDalrazoException()
		{
			// DalrazoException carries the delegate's name in Funcion and the factory's original
			// error in InnerException.
			var sinSql = Assert.Throws<DalrazoException>(() => this.driver.CrearSql<SinSql>());
			Assert.Equal("SinSql", sinSql.Funcion);
			Assert.IsType<InvalidOperationException>(sinSql.InnerException);
			var sinFilas = Assert.Throws<DalrazoException>(() => this.driver.CrearSql<SinFilas>());
			Assert.Equal("SinFilas", sinFilas.Funcion);
			Assert.IsType<NotSupportedException>(sinFilas.InnerException);
		}
	}
}
