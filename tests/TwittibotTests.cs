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
				// Names are numbered from zero in argument order, so the SQL must use @p0, @p1 and
				// so on to match aoValues.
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
			// A fresh instance still sees the post because the posting stub keeps one static list
			// shared by every TwitterNet.
			TimeLineItems oTimeLineItems = new Twittibot().GetTimeLineItems();

			Assert.Equal("", oTwittibot.ErrorMessage);
			DataTable dtMarked = new DataTable();
			new SqlDataAdapter("SELECT Title, URL FROM RelationshipLinks WHERE DateLastTweeted IS NOT NULL", this.oSQLConnection).Fill(dtMarked);
			DataRow drMarked = (DataRow)Assert.Single(dtMarked.Rows);
			TimeLineItem oTimeLineItem = (TimeLineItem)Assert.Single(oTimeLineItems);
			Assert.Equal(drMarked["Title"] + " " + drMarked["URL"], oTimeLineItem.TweetText);
			Assert.Equal("poster", oTimeLineItem.ScreenName);
		}

		[Fact]
		public void TweetWithNoLinksReportsTheFailureAndPostsNothing()
		{
			Run("INSERT INTO TwitterClients (UserName, Password) VALUES (@p0, @p1)", "nolinks", "secret");

			Twittibot oTwittibot = new Twittibot();
			oTwittibot.Tweet();

			Assert.NotEqual("", oTwittibot.ErrorMessage);
			Assert.Empty(new Twittibot().GetTimeLineItems());
		}

		[Fact]
		public void TimeLineWithNoAccountIsEmpty()
		{
			Run("INSERT INTO RelationshipLinks (ID, Title, URL) VALUES (@p0, @p1, @p2)", 1, "First", "http://example.com/1");

			Assert.Empty(new Twittibot().GetTimeLineItems());
		}
	}
}
