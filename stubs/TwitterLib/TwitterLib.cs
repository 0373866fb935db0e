// Stand-in for the TwitterLib library and the posting service behind it, written from its callers
// in src/Twittibot.cs. Posts are kept in memory for the running process and shared by every
// TwitterNet, so a post made through one instance shows up in the next timeline read.
using System;
using System.Collections.Generic;
using System.Security;

namespace TwitterLib
{
	public class User
	{
		public int Id { get; set; }
		public string ScreenName { get; set; }
		public string ImageUrl { get; set; } = "";
	}

	public class Tweet
	{
		public string Text { get; set; }
		public User User { get; set; }
		public DateTime DateCreated { get; set; }

		public string RelativeTime
		{
			get
			{
				TimeSpan tsAge = DateTime.Now - DateCreated;
				if (tsAge.TotalMinutes < 1)
					return "less than a minute ago";
				if (tsAge.TotalHours < 1)
					return Plural((int)tsAge.TotalMinutes, "minute") + " ago";
				if (tsAge.TotalDays < 1)
					return "about " + Plural((int)tsAge.TotalHours, "hour") + " ago";
				return Plural((int)tsAge.TotalDays, "day") + " ago";
			}
		}

		private static string Plural(int iCount, string strUnit)
		{
			return iCount + " " + strUnit + (iCount == 1 ? "" : "s");
		}
	}

	public class TweetCollection : List<Tweet>
	{
	}

	public class TwitterNet
	{
		private static readonly List<Tweet> mlstTweets = new List<Tweet>();
		private static readonly Dictionary<string, User> mdicUsers = new Dictionary<string, User>(StringComparer.OrdinalIgnoreCase);

		private readonly string mstrUserName;
		private readonly SecureString mssPassword;

		public string ClientName { get; set; }

		public TwitterNet(string userName, SecureString password)
		{
			mstrUserName = userName;
			mssPassword = password;
		}

		public void Login()
		{
			if (string.IsNullOrEmpty(mstrUserName) || mssPassword == null || mssPassword.Length == 0)
				throw new InvalidOperationException("Login failed: a user name and password are required.");
		}

		public void AddTweet(string text)
		{
			if (string.IsNullOrEmpty(text))
				throw new ArgumentException("A post needs some text.");
			lock (mlstTweets)
			{
				mlstTweets.Add(new Tweet { Text = text, User = GetUser(mstrUserName), DateCreated = DateTime.Now });
			}
		}

		public TweetCollection GetUserTimeline(string userName)
		{
			TweetCollection oTweets = new TweetCollection();
			lock (mlstTweets)
			{
				for (int i = mlstTweets.Count - 1; i >= 0; i--)
				{
					if (string.Equals(mlstTweets[i].User.ScreenName, userName, StringComparison.OrdinalIgnoreCase))
						oTweets.Add(mlstTweets[i]);
				}
			}
			return oTweets;
		}

		private static User GetUser(string strScreenName)
		{
			User oUser;
			if (!mdicUsers.TryGetValue(strScreenName, out oUser))
			{
				oUser = new User { Id = mdicUsers.Count + 1, ScreenName = strScreenName };
				mdicUsers.Add(strScreenName, oUser);
			}
			return oUser;
		}
	}
}
