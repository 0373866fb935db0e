/*
 * Drives the bot's database and Twitter work: it reads account credentials and a random link from
 * stored procedures, posts the link's title and URL through TwitterLib, then records the post
 * against the link's ID. The steps pass results to each other through protected fields (user name,
 * password, tweet text, record ID), so they depend on being called in order. Each step traps its
 * own exceptions and appends the message to ErrorMessage instead of throwing. GetTimeLineItems
 * uses the same credentials to fetch the account's own timeline as TimeLineItems.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using TwitterLib;

namespace TwittibotWPF
{
	public class Twittibot : BaseClass
	{
		protected string mstrTweetText = "";
		protected string mstrUserName = "";
		protected string mstrPassword = "";
		/// <summary>
		/// Only appended to inside this class; Tweet compares its length before and after the steps
		/// to tell whether one failed.
		/// </summary>
		protected string mstrErrorMessage = "";
		

		protected int mintInterval;
		/// <summary>
		/// Set by GetRelationshipLinks and read by SetDateLastTweeted to mark which link was
		/// posted.
		/// </summary>
		protected int mintRecordID;

        public string ErrorMessage
        {
            get { return mstrErrorMessage; }
            set { mstrErrorMessage = value; }
        }
        public string TweetText
		{
			get { return mstrTweetText; }
			set { mstrTweetText = value; }
		}
        public int Interval
        {
            get { return mintInterval; }
            set { mintInterval = value; }
        }

		/// <summary>
		/// Runs the update procedure for mintRecordID; the finally block closes the connection
		/// whether or not the update succeeded.
		/// </summary>
		private void SetDateLastTweeted()
		{
			SqlCommand oSQLComm = new SqlCommand();

			try
			{
				this.SetSQLConnection(true);
				oSQLComm.Connection = this.oSQLConnection;
				oSQLComm.CommandType = CommandType.StoredProcedure;
				oSQLComm.CommandText = "usp_UpdateRelationshipsDateLastTweeted";
				oSQLComm.Parameters.AddWithValue("@ID", mintRecordID);
				oSQLComm.ExecuteNonQuery();
			}
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}
			finally
			{
				oSQLComm.Dispose();
				this.SetSQLConnection(false);
			}


		}
		private void GetTwitterClients()
		{
			DataSet dsGetTwitterClients = new DataSet();
			SqlCommand oSQLComm = new SqlCommand();
			SqlDataAdapter oSQLAdap = new SqlDataAdapter();

			try
			{
				this.SetSQLConnection(true);
				oSQLComm.Connection = this.oSQLConnection;
				oSQLComm.CommandType = CommandType.StoredProcedure;
				oSQLComm.CommandText = "usp_GetTwitterClients";

				oSQLAdap.SelectCommand = oSQLComm;
				oSQLAdap.Fill(dsGetTwitterClients);
				
				// Only the first row is read; an empty result throws here, the message is
				// recorded, and the credential fields keep their earlier values.
				mstrUserName = dsGetTwitterClients.Tables[0].Rows[0]["UserName"].ToString();
				mstrPassword = dsGetTwitterClients.Tables[0].Rows[0]["Password"].ToString();


            }
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}
			finally
			{
				oSQLAdap.Dispose();
				oSQLComm.Dispose();
				this.SetSQLConnection(false);
			}

		}
		private void UpdateTwitter()
		{
			System.Security.SecureString ssPassword = new SecureString();
			TwitterNet myTwitter = null;
			try
			{
				// Copies the stored password into a SecureString because that is what the
				// TwitterNet constructor is given.
				foreach (char c in mstrPassword.ToCharArray())
				{
					ssPassword.AppendChar(c);
				}
				myTwitter = new TwitterLib.TwitterNet(mstrUserName, ssPassword);
				// Login comes before AddTweet; a failure anywhere here is recorded, and Tweet then
				// skips SetDateLastTweeted.
				myTwitter.Login();

				myTwitter.ClientName = "The TwittiBot";
				myTwitter.AddTweet(mstrTweetText.ToString());
			}
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}



		}
		
		private void GetTwitterAccount()
		{
			DataSet dsGetTwitterClients = new DataSet();
			SqlCommand oSQLComm = new SqlCommand();
			SqlDataAdapter oSQLAdap = new SqlDataAdapter();

			try
			{
				this.SetSQLConnection(true);
				oSQLComm.Connection = this.oSQLConnection;
				oSQLComm.CommandType = CommandType.StoredProcedure;
				oSQLComm.CommandText = "usp_GetTwitterClients";

				oSQLAdap.SelectCommand = oSQLComm;
				oSQLAdap.Fill(dsGetTwitterClients);
				// The command and adapter are disposed right after Fill because the filled DataSet
				// stays readable without them.
				oSQLAdap.Dispose();
				oSQLComm.Dispose();

				// Same first-row rule as GetTwitterClients: an empty result is recorded as an
				// error and the credentials stay unchanged.
				mstrUserName = dsGetTwitterClients.Tables[0].Rows[0]["UserName"].ToString();
				mstrPassword = dsGetTwitterClients.Tables[0].Rows[0]["Password"].ToString();


			}
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}
			finally
			{

				this.SetSQLConnection(false);
			}

		}
		private void GetRelationshipLinks()
		{
			DataSet dsGetRelationshipLinks = new DataSet();
			SqlCommand oSQLComm = new SqlCommand();
			SqlDataAdapter oSQLAdap = new SqlDataAdapter();
			int iNumberOfRows = 0;
			int iRandomRow = 0;

			try
			{
				this.SetSQLConnection(true);
				oSQLComm.Connection = this.oSQLConnection;
				oSQLComm.CommandType = CommandType.StoredProcedure;
				oSQLComm.CommandText = "usp_GetRelationshipLinks";

				oSQLAdap.SelectCommand = oSQLComm;
				oSQLAdap.Fill(dsGetRelationshipLinks);
				oSQLAdap.Dispose();
				oSQLComm.Dispose();
				iNumberOfRows = dsGetRelationshipLinks.Tables[0].Rows.Count;
				Random oRandom = new Random();
				// Next(n) returns 0 to n-1, so with 4 rows one of rows 0–3 is picked; with no rows
				// it returns 0, Rows[0] throws, and the error stops the tweet.
				iRandomRow = oRandom.Next(iNumberOfRows);
				// The tweet is the row's Title and URL joined by a single space.
				mstrTweetText = dsGetRelationshipLinks.Tables[0].Rows[iRandomRow]["Title"].ToString() + " " +
								dsGetRelationshipLinks.Tables[0].Rows[iRandomRow]["URL"].ToString();
				// The unboxing cast requires the ID column to hold an int and throws otherwise.
				mintRecordID = (int)dsGetRelationshipLinks.Tables[0].Rows[iRandomRow]["ID"];
			}
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}
			finally
			{
				
				this.SetSQLConnection(false);
			}
		}
		
		/// <summary>
		/// If anything fails, the bare catch discards the exception without touching ErrorMessage
		/// and returns the items gathered so far, possibly none.
		/// </summary>
		public TimeLineItems GetTimeLineItems()
		{
			System.Security.SecureString ssPassword = new SecureString();
			TwitterNet myTwitter = null;
			TimeLineItems oTimeLineItems = new TimeLineItems();
			try
			{

				
				// Errors from loading the account go to ErrorMessage only, and the login below
				// goes ahead with whatever credentials the fields hold.
				GetTwitterAccount();
				
				foreach (char c in this.mstrPassword.ToCharArray())
				{
					ssPassword.AppendChar(c);
				}
				myTwitter = new TwitterNet(this.mstrUserName, ssPassword);
				myTwitter.Login();


				TweetCollection oTweetCollection = myTwitter.GetUserTimeline(this.mstrUserName);
				foreach (TwitterLib.Tweet oTweet in oTweetCollection)
				{
					TimeLineItem oTimeLineItem = new TimeLineItem();
					oTimeLineItem.ScreenName = oTweet.User.ScreenName.ToString();
					oTimeLineItem.TweetText = oTweet.Text.ToString();
					// This is the poster's user ID, not the tweet's.
					oTimeLineItem.ID = oTweet.User.Id;
					oTimeLineItem.ImageURL = oTweet.User.ImageUrl.ToString();
					oTimeLineItem.RelativeTime = oTweet.RelativeTime.ToString();
					oTimeLineItems.Add(oTimeLineItem);
					

				}
			}
			catch
			{
			}

			return oTimeLineItems;
		}
		/// <summary>
		/// The order matters. First the account, then the link (which sets the text and record ID),
		/// then the post, then the date update. Each step catches its own errors and adds them to
		/// ErrorMessage; after a failed step nothing is posted or marked.
		/// </summary>
		public void Tweet()
		{

			try
			{
				// Snapshot of the error length; any growth after a step means that step failed.
				int iErrorLength = this.mstrErrorMessage.Length;
				GetTwitterAccount();
				GetRelationshipLinks();
				if (this.mstrErrorMessage.Length == iErrorLength)
				{
					UpdateTwitter();
				}
				// Checked again so a failed post leaves the link's last-tweeted date unchanged.
				if (this.mstrErrorMessage.Length == iErrorLength)
				{
					SetDateLastTweeted();
				}
			}
			catch (Exception Ex)
			{
				this.mstrErrorMessage += Ex.Message.ToString();
			}

		}
		

	}
}
