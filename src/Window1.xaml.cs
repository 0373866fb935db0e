/*
 * Main window: it shows the account's timeline at startup and on Refresh, and Start runs a
 * one-second DispatcherTimer whose ticks update a clock and a seconds countdown. The first
 * countdown is sized to reach the next five-minute mark on the clock, and after that it restarts
 * at 300 seconds. Each time it reaches zero, a fresh Twittibot posts a tweet on a background
 * thread, so the database and network work runs off the UI thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Data.SqlClient;

namespace TwittibotWPF
{
	/// <summary>
	/// Interaction logic for Window1.xaml
	/// </summary>
	public partial class Window1 : Window
	{
		System.Windows.Threading.DispatcherTimer timer;
		private bool blnIntervalReached = false;
		private int iFiveMinuteCountdown;
		private string mstrErrorMessage;
		Twittibot oTwittiBot;
		public Window1()
		{
			InitializeComponent();
			// Loads the timeline synchronously, so construction waits on the database and Twitter
			// calls.
			LoadTimeLine();
		}
		public string GetTime()
		{

			string strReturn = "";
			int iHour, iMinute, iSecond;

			iHour = DateTime.Now.Hour;
			iMinute = DateTime.Now.Minute;
			iSecond = DateTime.Now.Second;
			// Pads each part to two digits, e.g. 9:05:07 becomes 09:05:07.
			strReturn = iHour < 10 ? "0" + iHour.ToString() : iHour.ToString() ;
			strReturn += ":" + (iMinute < 10 ? "0" + iMinute.ToString() : iMinute.ToString());
			strReturn += ":" + (iSecond < 10 ? "0" + iSecond.ToString() : iSecond.ToString());

			return strReturn;
		}
		public void Timer_Tick(object sender, EventArgs eArgs)
		{
			// Ticks from a timer replaced by a later Start click no longer match the field and are
			// ignored.
			if (sender == timer)
			{
				Main();
			}
		}
		public Int32 InitializeFiveMinuteCountdown(DateTime StartDate)
		{
			int iMinutes = 0;
			int iReturn = 0;
			TimeSpan TimeDifference = new TimeSpan();
			int iHour = 0;
			
			try
			{
				iMinutes = GetNextFiveMinuteInterval(StartDate.Minute);
				// At minutes 56–59 the next mark is 60, which rolls over to minute 0 of the next
				// hour.
				if (iMinutes == 60)
				{
					iHour = DateTime.Now.Hour + 1;
					iMinutes = 0;
				}
				else
				{
					iHour = DateTime.Now.Hour;
				}
				// Starting exactly on a mark, e.g. 10:15:20, targets 10:20 rather than a time
				// already past.
				if (iMinutes == DateTime.Now.Minute)
				{
					iMinutes += 5;
				}
				TimeDifference = DateTime.Today.AddHours(iHour)
												.AddMinutes(iMinutes)
												.Subtract(DateTime.Now);
				// At 10:07:30 the target is 10:10:00, a gap of 2:30, giving 2*60+30+1 = 151
				// seconds; whole hours are ignored, which is fine because the gap stays within
				// five minutes.
				iReturn = ( TimeDifference.Minutes * 60 ) + TimeDifference.Seconds + 1;
			}
			catch (Exception Ex)
			{
				mstrErrorMessage += Ex.Message.ToString();
			}
			return iReturn;
		}
		private void Main()
		{
			// Update Clock
			lblTime.Content = DateTime.Now.ToString();
			
			// Update FiveMinuteCountdown
			iFiveMinuteCountdown--;
			lblFiveMinuteCountdown.Content = iFiveMinuteCountdown;


			
			// Tweet away!
			if(iFiveMinuteCountdown == 0)
			{
				txtStatus.Text += DateTime.Now.TimeOfDay.ToString() + "\r\n";
				txtStatus.Text += "5 minute interval reached.\r\n";
				txtStatus.Text += "----------------------------------------------\r\n";
				oTwittiBot = new Twittibot();
				System.Threading.Thread oThread = 
					new System.Threading.Thread(new System.Threading.ThreadStart( oTwittiBot.Tweet ) );
				oThread.Start();
				// 300 seconds is five minutes, so later tweets follow at that spacing.
				iFiveMinuteCountdown = 300;
			}
		}
		private int GetNextFiveMinuteInterval(int Minutes)
		{
			int iModulus;
			int iIndex = 0;
			try
			{
				iIndex = Minutes;
				// Counts up to the first multiple of 5, e.g. 7 gives 10, 15 stays 15, and 56–59
				// give 60.
				while (iIndex <= 60)
				{
					iModulus = iIndex % 5;
					if (iModulus == 0)
					{
						break;
					}
					else
					{
						iIndex++;
					}
				}

			}
			catch (Exception Ex)
			{
				mstrErrorMessage += Ex.Message.ToString();
			}

			return iIndex;
		}
		private void LoadTimeLine()
		{
			Twittibot oTwittibot = new Twittibot();
			TimeLineItems oTimeLineItems;
			oTimeLineItems = oTwittibot.GetTimeLineItems();
			lstTimeLine.ItemsSource = oTimeLineItems;
			
		}

		private void StartTimer()
		{
			timer = new System.Windows.Threading.DispatcherTimer();
			timer.Interval = TimeSpan.FromSeconds(1);
			timer.Tick += new EventHandler( Timer_Tick );
			timer.Start();
			lblTime.Content = DateTime.Now;
			// Rebuilt from its parts so the fractional seconds are dropped.
			DateTime dtStartDate = new DateTime( DateTime.Now.Year,
													DateTime.Now.Month,
													DateTime.Now.Day,
													DateTime.Now.Hour,
													DateTime.Now.Minute,
													DateTime.Now.Second);
			iFiveMinuteCountdown = InitializeFiveMinuteCountdown( dtStartDate );
			txtStatus.Text += "Running...current session started at " + DateTime.Now.ToString() + "\r\n";
		}
		private void btnRefresh_Click(object sender, RoutedEventArgs e)
		{
			LoadTimeLine();
		}
		private void btnStart_Click(object sender, RoutedEventArgs e)
		{
			StartTimer();
		}

		private void btnStop_Click(object sender, RoutedEventArgs e)
		{
			// Stop can be pressed before Start has created a timer.
			if (timer != null)
			{
				timer.Stop();
			}
		}

	}
}
