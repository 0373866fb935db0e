/*
 * Data holder for one timeline entry shown in the window's list: screen name, text, avatar URL,
 * relative time and a numeric ID, each a get/set property over a protected field.
 */
using System.Windows;
using System.Windows.Controls;


namespace TwittibotWPF
{
	public class TimeLineItem
	{
		protected int mintID;
		protected string mstrTweetText;
		protected string mstrScreenName;
		protected string mstrImageURL;
		protected string mstrRelativeTime;


        /// <summary>
        /// Filled from the poster's user ID, so every entry by the same user carries the same
        /// value.
        /// </summary>
        public int ID
        {
            get { return mintID; }
            set { mintID = value; }
        }
        public string ImageURL
        {
            get { return mstrImageURL; }
            set { mstrImageURL = value; }
        }
        public string TweetText
		{
			get { return mstrTweetText; }
			set { mstrTweetText = value; }
		}
        public string ScreenName
        {
            get { return mstrScreenName; }
            set { mstrScreenName = value; }
        }
        public string RelativeTime
        {
            get { return mstrRelativeTime; }
            set { mstrRelativeTime = value; }
        }

        public TimeLineItem()
        { 
            
        }
    }
}
