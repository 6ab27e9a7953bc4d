/*
 * Checks ConvertNamedParametersToPositionalParameters on a MySqlCommand. Each @name that matches a
 * parameter becomes ?, and the parameter list is rebuilt in order of appearance, with a parameter
 * repeated for each repeated reference.
 */
using Dalrazo.Bd.OleDb;
using MySql.Data.MySqlClient;
using Xunit;

namespace Dalrazo.Bd.Tests
{
	public class OleDbCommandExtensionsTests
	{
		[Fact]
		public void ParametrosConNombrePasanAPosicionalesEnOrdenDeAparicion()
		{
			var comando = new MySqlCommand("SELECT @b, @a, @b");
			comando.Parameters.AddWithValue("a", 1);
			comando.Parameters.AddWithValue("b", 2);
			comando.ConvertNamedParametersToPositionalParameters();
			// "@b, @a, @b" gives three placeholders, built from the two original parameters.
			Assert.Equal("SELECT ?, ?, ?", comando.CommandText);
			Assert.Equal(3, comando.Parameters.Count);
			// In order of appearance the values are 2, 1 and 2, so b is copied for both of its
			// uses.
			Assert.Equal(2, comando.Parameters[0].Value);
			Assert.Equal(1, comando.Parameters[1].Value);
			Assert.Equal(2, comando.Parameters[2].Value);
		}

		[Fact]
		public void ArrobasSinParametroQuedanEnElTexto()
		{
			var comando = new MySqlCommand("SELECT @@a, @@version, @x, @a");
			comando.Parameters.AddWithValue("a", 1);
			comando.ConvertNamedParametersToPositionalParameters();
			// Names after @@ and names without a matching parameter, such as @x, stay in the text;
			// only @a is replaced.
			Assert.Equal("SELECT @@a, @@version, @x, ?", comando.CommandText);
			Assert.Equal(1, comando.Parameters.Count);
			Assert.Equal(1, comando.Parameters[0].Value);
		}
	}
}
