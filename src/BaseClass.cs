/*
 * Holds one SQL Server connection built from the ConnectionString setting and lets subclasses open
 * or close it around each command.
 */
using System.Data;
using System.Data.SqlClient;

namespace TwittibotWPF
{
	public class BaseClass
	{

		protected string strSQLConnectionString;
		protected SqlConnection oSQLConnection;
		
		public BaseClass() 
		{
			strSQLConnectionString = Properties.Settings.Default.ConnectionString;
			this.oSQLConnection = new SqlConnection(strSQLConnectionString.ToString());


		
		}
		protected void SetSQLConnection(bool Open) 
		{

			if (this.strSQLConnectionString != null)
			{
				if (Open == true)
				{
					// Opening only from Closed means a second open request on a connection that is
					// already open does nothing.
					if (this.oSQLConnection.State == ConnectionState.Closed)
					{
						this.oSQLConnection.Open();
					}
				}
				else if (this.oSQLConnection.State == ConnectionState.Open)
				{
					this.oSQLConnection.Close();
				}
			 
			}
		}

		

		
	}
}
