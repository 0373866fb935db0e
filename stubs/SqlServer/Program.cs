// Stand-in for SQL Server, written from what the program's SqlClient calls need; it is not a
// database server. It listens on loopback port 1433 and speaks just enough TDS 7.4 for
// SqlConnection.Open, SqlDataAdapter.Fill and ExecuteNonQuery: PRELOGIN (no encryption), LOGIN7
// (any login is taken), SQL batches and RPC calls, with int and nvarchar parameters. The SQL runs
// in an in-memory SQLite database. Usage: SqlServer schema.sql [data.sql ...]
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
	public record ResultSet(string[] Names, List<object[]> Rows);

	public static class Program
	{
		static readonly SqliteConnection oDatabase = new SqliteConnection("Data Source=:memory:");
		static readonly Dictionary<string, string> dicProcedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		static readonly byte[] abCollation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly Regex rxProcedure = new Regex(@"^(?:\s*--[^\n]*)*\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?.*?\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		public static void Main(string[] args)
		{
			oDatabase.Open();
			foreach (string strFile in args)
				foreach (string strBatch in Regex.Split(File.ReadAllText(strFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
					Execute(strBatch, []);
			TcpListener oListener = new TcpListener(IPAddress.Loopback, 1433);
			oListener.Start();
			Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433");
			while (true)
			{
				TcpClient oClient = oListener.AcceptTcpClient();
				new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
			}
		}

		/// <summary>
		/// A CREATE PROCEDURE batch is kept, and its body runs when the procedure is called; any
		/// other SQL runs as sent, its parameters bound by name.
		/// </summary>
		static (List<ResultSet> Sets, int Affected) Execute(string strSql, IEnumerable<KeyValuePair<string, object>> parameters)
		{
			List<ResultSet> lstSets = new List<ResultSet>();
			Match oMatch = rxProcedure.Match(strSql);
			lock (oDatabase)
			{
				if (oMatch.Success)
					dicProcedures[oMatch.Groups[1].Value] = oMatch.Groups[2].Value;
				if (oMatch.Success || string.IsNullOrWhiteSpace(strSql))
					return (lstSets, 0);
				using SqliteCommand oCommand = new SqliteCommand(strSql, oDatabase);
				foreach (KeyValuePair<string, object> oParameter in parameters)
					oCommand.Parameters.AddWithValue(oParameter.Key, oParameter.Value);
				using SqliteDataReader oReader = oCommand.ExecuteReader();
				do
				{
					if (oReader.FieldCount == 0)
						continue;
					ResultSet oSet = new ResultSet(Enumerable.Range(0, oReader.FieldCount).Select(oReader.GetName).ToArray(), new List<object[]>());
					while (oReader.Read())
					{
						object[] aoValues = new object[oReader.FieldCount];
						oReader.GetValues(aoValues);
						oSet.Rows.Add(aoValues);
					}
					lstSets.Add(oSet);
				} while (oReader.NextResult());
				return (lstSets, Math.Max(oReader.RecordsAffected, 0));
			}
		}

		static void Serve(TcpClient oClient)
		{
			using (oClient)
			{
				NetworkStream oStream = oClient.GetStream();
				try
				{
					while (true)
					{
						byte[] abMessage = ReadMessage(oStream, out byte bType);
						MemoryStream oReply = new MemoryStream();
						BinaryWriter oWriter = new BinaryWriter(oReply);
						if (bType == 0x12)
						{
							// PRELOGIN: version 16.0, then encryption not supported, so no TLS follows.
							oWriter.Write(new byte[] { 0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2 });
						}
						else if (bType == 0x10)
						{
							// LOGIN7: the default collation (SqlClient sends it with each nvarchar parameter),
							// LOGINACK for TDS 7.4, then DONE.
							WriteToken(oWriter, 0xE3, w => { w.Write(new byte[] { 7, 5 }); w.Write(abCollation); w.Write((byte)0); });
							WriteToken(oWriter, 0xAD, w => { w.Write(new byte[] { 1, 0x74, 0, 0, 4 }); WriteBVarChar(w, "SqlServer stand-in"); w.Write(new byte[] { 16, 0, 0, 0 }); });
							WriteDone(oWriter, 0xFD, 0, 0, 0);
						}
						else if (bType == 0x01 || bType == 0x03)
							Answer(oWriter, abMessage, bType == 0x03);
						else
							continue;
						Send(oStream, oReply.ToArray());
					}
				}
				catch (IOException)
				{
				}
			}
		}

		/// <summary>
		/// Runs a SQL batch or an RPC request, after its ALL_HEADERS, and writes each result set
		/// with its DONE, then the final DONE (DONEPROC for RPC) with the rows affected. A failure
		/// is sent as an ERROR token, which SqlClient throws as a SqlException.
		/// </summary>
		static void Answer(BinaryWriter oWriter, byte[] abMessage, bool blnRpc)
		{
			byte bDone = blnRpc ? (byte)0xFE : (byte)0xFD;
			try
			{
				int iStart = BitConverter.ToInt32(abMessage, 0);
				(List<ResultSet> lstSets, int iAffected) = blnRpc
					? Call(new BinaryReader(new MemoryStream(abMessage, iStart, abMessage.Length - iStart)))
					: Execute(Encoding.Unicode.GetString(abMessage, iStart, abMessage.Length - iStart), []);
				foreach (ResultSet oSet in lstSets)
				{
					WriteResultSet(oWriter, oSet);
					WriteDone(oWriter, blnRpc ? (byte)0xFF : bDone, 0x11, 0xC1, oSet.Rows.Count);
				}
				WriteDone(oWriter, bDone, 0x10, 0, iAffected);
			}
			catch (Exception Ex)
			{
				WriteToken(oWriter, 0xAA, w =>
				{
					w.Write(50000);
					w.Write(new byte[] { 1, 16 });
					w.Write((ushort)Ex.Message.Length);
					w.Write(Encoding.Unicode.GetBytes(Ex.Message));
					WriteBVarChar(w, "");
					WriteBVarChar(w, "");
					w.Write(1);
				});
				WriteDone(oWriter, bDone, 0x02, 0, 0);
			}
		}

		/// <summary>
		/// An RPC request names a stored procedure, or gives sp_executesql by its number (10),
		/// whose first parameter is the SQL and second the declaration of the rest.
		/// </summary>
		static (List<ResultSet>, int) Call(BinaryReader oReader)
		{
			ushort usNameLength = oReader.ReadUInt16();
			string strName = usNameLength == 0xFFFF ? "#" + oReader.ReadUInt16() : ReadUnicode(oReader, usNameLength);
			oReader.ReadUInt16();
			List<KeyValuePair<string, object>> lstParameters = new List<KeyValuePair<string, object>>();
			while (oReader.BaseStream.Position < oReader.BaseStream.Length)
			{
				string strParameter = ReadUnicode(oReader, oReader.ReadByte());
				oReader.ReadByte();
				lstParameters.Add(new KeyValuePair<string, object>(strParameter, ReadValue(oReader)));
			}
			if (strName == "#10" || strName.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
				return Execute((string)lstParameters[0].Value, lstParameters.Skip(2));
			string strBody;
			lock (oDatabase)
			{
				if (!dicProcedures.TryGetValue(strName, out strBody))
					throw new InvalidOperationException("Could not find stored procedure '" + strName + "'.");
			}
			return Execute(strBody, lstParameters);
		}

		static object ReadValue(BinaryReader oReader)
		{
			byte bType = oReader.ReadByte();
			if (bType == 0x26)
			{
				// INTN: tinyint, smallint, int or bigint by its length; 0 is NULL.
				oReader.ReadByte();
				switch (oReader.ReadByte())
				{
					case 0: return DBNull.Value;
					case 1: return oReader.ReadByte();
					case 2: return oReader.ReadInt16();
					case 4: return oReader.ReadInt32();
					default: return oReader.ReadInt64();
				}
			}
			if (bType == 0xE7)
			{
				// NVARCHAR: maximum length and collation, then the length in bytes; 0xFFFF is NULL.
				oReader.ReadBytes(7);
				ushort usLength = oReader.ReadUInt16();
				return usLength == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(oReader.ReadBytes(usLength));
			}
			throw new NotSupportedException("Parameter type 0x" + bType.ToString("X2") + " is not supported.");
		}

		/// <summary>
		/// COLMETADATA then one ROW a row. A column whose values are all integers or NULL is INTN,
		/// any other NVARCHAR(4000).
		/// </summary>
		static void WriteResultSet(BinaryWriter oWriter, ResultSet oSet)
		{
			bool[] ablnInt = new bool[oSet.Names.Length];
			oWriter.Write((byte)0x81);
			oWriter.Write((ushort)oSet.Names.Length);
			for (int i = 0; i < oSet.Names.Length; i++)
			{
				ablnInt[i] = oSet.Rows.All(aoRow => aoRow[i] is long || aoRow[i] is DBNull);
				oWriter.Write(0);
				oWriter.Write((ushort)1);
				oWriter.Write(ablnInt[i] ? new byte[] { 0x26, 4 } : new byte[] { 0xE7, 0x40, 0x1F }.Concat(abCollation).ToArray());
				WriteBVarChar(oWriter, oSet.Names[i]);
			}
			foreach (object[] aoRow in oSet.Rows)
			{
				oWriter.Write((byte)0xD1);
				for (int i = 0; i < aoRow.Length; i++)
				{
					if (aoRow[i] is DBNull)
						oWriter.Write(ablnInt[i] ? new byte[] { 0 } : new byte[] { 0xFF, 0xFF });
					else if (ablnInt[i])
					{
						oWriter.Write((byte)4);
						oWriter.Write(Convert.ToInt32(aoRow[i]));
					}
					else
					{
						byte[] abText = Encoding.Unicode.GetBytes(Convert.ToString(aoRow[i], CultureInfo.InvariantCulture));
						oWriter.Write((ushort)abText.Length);
						oWriter.Write(abText);
					}
				}
			}
		}

		static void WriteDone(BinaryWriter oWriter, byte bToken, ushort usStatus, ushort usCommand, long lCount)
		{
			oWriter.Write(bToken);
			oWriter.Write(usStatus);
			oWriter.Write(usCommand);
			oWriter.Write(lCount);
		}

		static void WriteToken(BinaryWriter oWriter, byte bToken, Action<BinaryWriter> actBody)
		{
			MemoryStream oBody = new MemoryStream();
			actBody(new BinaryWriter(oBody));
			oWriter.Write(bToken);
			oWriter.Write((ushort)oBody.Length);
			oWriter.Write(oBody.ToArray());
		}

		static void WriteBVarChar(BinaryWriter oWriter, string strText)
		{
			oWriter.Write((byte)strText.Length);
			oWriter.Write(Encoding.Unicode.GetBytes(strText));
		}

		static string ReadUnicode(BinaryReader oReader, int iLength)
		{
			return Encoding.Unicode.GetString(oReader.ReadBytes(iLength * 2));
		}

		/// <summary>
		/// Reads the packets of one message, up to the one marked end of message.
		/// </summary>
		static byte[] ReadMessage(Stream oStream, out byte bType)
		{
			MemoryStream oMessage = new MemoryStream();
			byte[] abHeader = new byte[8];
			do
			{
				oStream.ReadExactly(abHeader);
				byte[] abData = new byte[(abHeader[2] << 8 | abHeader[3]) - 8];
				oStream.ReadExactly(abData);
				oMessage.Write(abData);
			} while ((abHeader[1] & 1) == 0);
			bType = abHeader[0];
			return oMessage.ToArray();
		}

		/// <summary>
		/// Sends a reply as tabular result packets of at most 4096 bytes, the login packet size.
		/// </summary>
		static void Send(Stream oStream, byte[] abReply)
		{
			for (int iOffset = 0; ; iOffset += 4088)
			{
				int iLength = Math.Min(4088, abReply.Length - iOffset);
				bool blnLast = iOffset + iLength == abReply.Length;
				oStream.Write(new byte[] { 4, (byte)(blnLast ? 1 : 0), (byte)((iLength + 8) >> 8), (byte)(iLength + 8), 0, 0, 1, 0 });
				oStream.Write(abReply, iOffset, iLength);
				if (blnLast)
					return;
			}
		}
	}
}
