using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace TwittibotWPF.Tests
{
	/// <summary>
	/// Runs against the SQL Server stand-in started with src/Database.sql, as the README's test
	/// command does. Each test puts in its own rows through the program's own connection.
	/// </summary>
	public class TwittibotTests : BaseClass
	{
		public TwittibotTests()
		{
			Run("DELETE FROM TwitterClients; DELETE FROM RelationshipLinks");
		}

		private void Run(string strSql, params object[] aoValues)
		{
			SqlCommand oSQLComm = new SqlCommand(strSql, this.oSQLConnection);
			for (int i = 0; i < aoValues.Length; i++)
			{
				oSQLComm.Parameters.AddWithValue("@p" + i, aoValues[i]);
			}
			this.SetSQLConnection(true);
			oSQLComm.ExecuteNonQuery();
			this.SetSQLConnection(false);
		}

		[Fact]
		public void TweetPostsOneLinkMarksItAndTheTimeLineListsIt()
		{
			Run("INSERT INTO TwitterClients (UserName, Password) VALUES (@p0, @p1)", "poster", "secret");
			Run("INSERT INTO RelationshipLinks (ID, Title, URL) VALUES (@p0, @p1, @p2)", 1, "First", "http://example.com/1");
			Run("INSERT INTO RelationshipLinks (ID, Title, URL) VALUES (@p0, @p1, @p2)", 2, "Second", "http://example.com/2");

			Twittibot oTwittibot = new Twittibot();
			oTwittibot.Tweet();
			TimeLineItems oTimeLineItems = new Twittibot().GetTimeLineItems();

			Assert.Equal("", oTwittibot.ErrorMessage);
			DataTable dtMarked = new DataTable();
			new SqlDataAdapter("SELECT Title, URL FROM RelationshipLinks WHERE DateLastTweeted IS NOT NULL", this.oSQLConnection).Fill(dtMarked);
			Assert.Equal(1, dtMarked.Rows.Count);
			Assert.Equal(1, oTimeLineItems.Count);
			Assert.Equal(dtMarked.Rows[0]["Title"] + " " + dtMarked.Rows[0]["URL"], oTimeLineItems[0].TweetText);
			Assert.Equal("poster", oTimeLineItems[0].ScreenName);
		}

		[Fact]
		public void TweetWithNoLinksReportsTheFailureAndPostsNothing()
		{
			Run("INSERT INTO TwitterClients (UserName, Password) VALUES (@p0, @p1)", "nolinks", "secret");

			Twittibot oTwittibot = new Twittibot();
			oTwittibot.Tweet();

			Assert.NotEqual("", oTwittibot.ErrorMessage);
			Assert.Equal(0, new Twittibot().GetTimeLineItems().Count);
		}

		[Fact]
		public void TimeLineWithNoAccountIsEmpty()
		{
			Run("INSERT INTO RelationshipLinks (ID, Title, URL) VALUES (@p0, @p1, @p2)", 1, "First", "http://example.com/1");

			Assert.Equal(0, new Twittibot().GetTimeLineItems().Count);
		}
	}
}
