/*
 * Typed list of TimeLineItem objects built on CollectionBase; each member forwards to the inner
 * List, and the window uses it as the timeline's ItemsSource.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace TwittibotWPF
{
	public class TimeLineItems : System.Collections.CollectionBase
	{

		public TimeLineItem this[int index] {
			
			// The cast throws if something other than a TimeLineItem was stored through the
			// untyped IList interface.
			get { return (TimeLineItem)List[index]; }
			set { List[index] = value; }
			
		}

		public int Add(TimeLineItem oTimeLineItem)
		{
			return List.Add(oTimeLineItem);
		}

		public int IndexOf(TimeLineItem oTimeLineItem)
		{
			return List.IndexOf(oTimeLineItem);

		}

		public void Insert(int index, TimeLineItem oTimeLineItem)
		{
			List.Insert(index, oTimeLineItem);
		}

		public void Remove(TimeLineItem oTimeLineItem)
		{
			List.Remove(oTimeLineItem);
		}

		public bool Contains(TimeLineItem oTimeLineItem)
		{
			return List.Contains(oTimeLineItem);
		}  
       
	}
}
