// SQL Server stand-in: one client connection, spoken in TDS 7.4.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class TdsSession
    {
        private const byte C_SqlBatch = 0x01, C_Attention = 0x06, C_Reply = 0x04, C_Login7 = 0x10, C_PreLogin = 0x12;
        private const byte C_Error = 0xAA, C_LoginAck = 0xAD, C_EnvChange = 0xE3, C_ColMetadata = 0x81, C_Row = 0xD1, C_Done = 0xFD;
        private const ushort C_DoneError = 0x02, C_DoneCount = 0x10, C_DoneAttention = 0x20;
        private static readonly byte[] C_Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly Stream FStream;
        private readonly Config FConfig;
        private int FPacketSize = 4096;
        private string FLogin;
        private string FDatabase = "master";

        public TdsSession(Stream aStream, Config aConfig)
        {
            FStream = aStream;
            FConfig = aConfig;
        }

        public void Run()
        {
            byte lType;
            byte[] lMessage;
            while ((lMessage = ReadMessage(out lType)) != null)
            {
                MemoryStream lReply = new MemoryStream();
                BinaryWriter lOut = new BinaryWriter(lReply, Encoding.Unicode);
                bool lKeepOpen = true;
                switch (lType)
                {
                    // The client's PRELOGIN options are not read, so the reply is the same
                    // whatever encryption or instance the client asks for. SQL Server negotiates
                    // encryption from the client's request.
                    case C_PreLogin: WritePreLogin(lOut); break;
                    case C_Login7: lKeepOpen = Login(lMessage, lOut); break;
                    case C_SqlBatch: Batch(lMessage, lOut); break;
                    case C_Attention: WriteDone(lOut, C_DoneAttention, 0, 0); break;
                    default: WriteError(lOut, 40000, 16, "The stand-in does not take TDS messages of type " + lType + "."); WriteDone(lOut, C_DoneError, 0, 0); break;
                }
                Send(lReply.ToArray());
                if (!lKeepOpen)
                {
                    return;
                }
            }
        }

        private byte[] ReadMessage(out byte aType)
        {
            MemoryStream lMessage = new MemoryStream();
            byte[] lHeader = new byte[8];
            aType = 0;
            do
            {
                if (!ReadFully(lHeader, 8))
                {
                    return null;
                }
                aType = lHeader[0];
                byte[] lBody = new byte[((lHeader[2] << 8) | lHeader[3]) - 8];
                if (!ReadFully(lBody, lBody.Length))
                {
                    return null;
                }
                lMessage.Write(lBody, 0, lBody.Length);
            } while ((lHeader[1] & 0x01) == 0);
            return lMessage.ToArray();
        }

        private bool ReadFully(byte[] aBuffer, int aCount)
        {
            for (int lRead = 0, n; lRead < aCount; lRead += n)
            {
                if ((n = FStream.Read(aBuffer, lRead, aCount - lRead)) <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends a reply as packets of the negotiated size, the last marked end of message.
        /// </summary>
        private void Send(byte[] aReply)
        {
            int lChunk = FPacketSize - 8, lPacketId = 1;
            for (int lOffset = 0; lOffset == 0 || lOffset < aReply.Length; lOffset += lChunk)
            {
                int lLength = Math.Min(lChunk, aReply.Length - lOffset);
                bool lLast = lOffset + lLength >= aReply.Length;
                byte[] lPacket = new byte[8 + lLength];
                lPacket[0] = C_Reply;
                lPacket[1] = (byte)(lLast ? 0x01 : 0x00);
                lPacket[2] = (byte)((8 + lLength) >> 8);
                lPacket[3] = (byte)(8 + lLength);
                lPacket[5] = 0x34;
                lPacket[6] = (byte)lPacketId++;
                Array.Copy(aReply, lOffset, lPacket, 8, lLength);
                FStream.Write(lPacket, 0, lPacket.Length);
            }
            FStream.Flush();
        }

        /// <summary>
        /// PRELOGIN reply: the version, encryption not supported, the instance accepted, no MARS.
        /// </summary>
        private void WritePreLogin(BinaryWriter aOut)
        {
            byte[][] lOptions = { VersionBytes().Concat(new byte[] { 0, 0 }).ToArray(), new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] lTokens = { 0x00, 0x01, 0x02, 0x04 };
            int lOffset = lOptions.Length * 5 + 1;
            for (int i = 0; i < lOptions.Length; i++)
            {
                aOut.Write(lTokens[i]);
                WriteBigEndian16(aOut, lOffset);
                WriteBigEndian16(aOut, lOptions[i].Length);
                lOffset += lOptions[i].Length;
            }
            aOut.Write((byte)0xFF);
            foreach (byte[] lOption in lOptions)
            {
                aOut.Write(lOption);
            }
        }

        /// <summary>
        /// LOGIN7: the login and its password (scrambled by the protocol: each byte has its
        /// nibbles swapped and is XORed with 0xA5) are checked against the configuration.
        /// </summary>
        private bool Login(byte[] aLogin, BinaryWriter aOut)
        {
            Func<int, string> lText = aField => Encoding.Unicode.GetString(aLogin, BitConverter.ToUInt16(aLogin, aField), 2 * BitConverter.ToUInt16(aLogin, aField + 2));
            string lUser = lText(40);
            byte[] lScrambled = Encoding.Unicode.GetBytes(lText(44));
            for (int i = 0; i < lScrambled.Length; i++)
            {
                int b = lScrambled[i] ^ 0xA5;
                lScrambled[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
            }
            string lPassword = Encoding.Unicode.GetString(lScrambled);
            string lDatabase = lText(68);
            FPacketSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(aLogin, 8)));

            string lExpected;
            // Integrated authentication is always refused here, whereas SQL Server accepts it for
            // Windows logins.
            if ((aLogin[25] & 0x80) != 0)
            {
                WriteError(aOut, 18452, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
            }
            else if (!FConfig.Passwords.TryGetValue(lUser, out lExpected) || lExpected != lPassword)
            {
                WriteError(aOut, 18456, 14, string.Format("Login failed for user '{0}'.", lUser));
            }
            else if (lDatabase.Length > 0 && FConfig.FindDatabase(lDatabase) == null)
            {
                WriteError(aOut, 4060, 11, string.Format("Cannot open database \"{0}\" requested by the login. The login failed.", lDatabase));
            }
            else
            {
                FLogin = lUser;
                FDatabase = lDatabase.Length > 0 ? FConfig.FindDatabase(lDatabase) : "master";
                WriteEnvChange(aOut, 1, FDatabase, "master");
                WriteEnvChange(aOut, 4, FPacketSize.ToString(), "4096");
                aOut.Write(C_EnvChange);
                aOut.Write((ushort)(3 + C_Collation.Length));
                aOut.Write((byte)7);
                aOut.Write((byte)C_Collation.Length);
                aOut.Write(C_Collation);
                aOut.Write((byte)0);

                byte[] lName = Encoding.Unicode.GetBytes("SQL Server stand-in");
                aOut.Write(C_LoginAck);
                aOut.Write((ushort)(1 + 4 + 1 + lName.Length + 4));
                aOut.Write((byte)1);
                aOut.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                aOut.Write((byte)(lName.Length / 2));
                aOut.Write(lName);
                aOut.Write(VersionBytes());
                WriteDone(aOut, 0, 0, 0);
                return true;
            }
            WriteDone(aOut, C_DoneError, 0, 0);
            return false;
        }

        private byte[] VersionBytes()
        {
            int[] lParts = FConfig.Version.Split('.').Select(int.Parse).ToArray();
            return new[] { (byte)lParts[0], (byte)lParts[1], (byte)(lParts[2] >> 8), (byte)lParts[2] };
        }

        /// <summary>
        /// Runs the statements the library sends: the database list, and a SELECT of built-in
        /// functions. Anything else is refused as SQL Server refuses bad syntax.
        /// </summary>
        private void Batch(byte[] aBatch, BinaryWriter aOut)
        {
            int lHeaders = BitConverter.ToInt32(aBatch, 0);
            // Whitespace is collapsed across the whole text, inside quoted literals too, so a
            // literal with runs of spaces or line breaks arrives changed. SQL Server keeps
            // literals as written.
            string lSql = Regex.Replace(Encoding.Unicode.GetString(aBatch, lHeaders, aBatch.Length - lHeaders), @"\s+", " ").Trim().TrimEnd(';');
            Match lMatch;
            if (Regex.IsMatch(lSql, @"^select (db\.)?name from (sys\.databases|master\.\.sysdatabases)( as db)? order by name$", RegexOptions.IgnoreCase))
            {
                // Only the databases named in the configuration are listed, so system databases
                // appear only if configured. SQL Server always lists them.
                List<object[]> lRows = FConfig.Databases.OrderBy(d => d, StringComparer.OrdinalIgnoreCase).Select(d => new object[] { d }).ToList();
                WriteResult(aOut, new[] { "name" }, new object[] { "" }, lRows);
            }
            else if ((lMatch = Regex.Match(lSql, @"^select (.+)$", RegexOptions.IgnoreCase)).Success)
            {
                List<string> lExpressions = SplitArguments(lMatch.Groups[1].Value);
                object[] lRow = new object[lExpressions.Count];
                for (int i = 0; i < lRow.Length; i++)
                {
                    string lError;
                    lRow[i] = Evaluate(lExpressions[i], out lError);
                    if (lError != null)
                    {
                        WriteError(aOut, 195, 15, lError);
                        WriteDone(aOut, C_DoneError, 0, 0);
                        return;
                    }
                }
                WriteResult(aOut, new string[lRow.Length], lRow, new List<object[]> { lRow });
            }
            else
            {
                WriteError(aOut, 102, 15, string.Format("Incorrect syntax near '{0}'.", lSql.Split(' ')[0]));
                WriteDone(aOut, C_DoneError, 0, 0);
            }
        }

        private object Evaluate(string aExpression, out string aError)
        {
            aError = null;
            Match lCall = Regex.Match(aExpression.Trim(), @"^(\w+)\s*\((.*)\)$");
            if (!lCall.Success)
            {
                aError = string.Format("'{0}' is not a recognized built-in function name.", aExpression.Trim());
                return null;
            }
            string[] lArgs = SplitArguments(lCall.Groups[2].Value).Select(a => Argument(a)).ToArray();
            switch (lCall.Groups[1].Value.ToUpperInvariant())
            {
                // Any argument to DB_NAME is ignored and the current database comes back. SQL
                // Server gives the name of the database whose id is passed.
                case "DB_NAME": return FDatabase;
                case "SERVERPROPERTY": return FConfig.ServerProperty(lArgs[0]);
                // A second argument naming another login is ignored here, where SQL Server checks
                // that login. A role that does not exist gives 0 here rather than NULL.
                case "IS_SRVROLEMEMBER": return FConfig.IsServerRoleMember(FLogin, lArgs[0]) ? 1 : 0;
                case "IS_MEMBER": return FConfig.IsDatabaseRoleMember(FLogin, FDatabase, lArgs[0]) ? 1 : 0;
                // Arguments beyond the third, a sub-securable such as a column and its class, are
                // ignored.
                case "HAS_PERMS_BY_NAME": return FConfig.HasPermission(FLogin, FDatabase, lArgs[0], lArgs[1], lArgs[2]) ? 1 : 0;
                default:
                    aError = string.Format("'{0}' is not a recognized built-in function name.", lCall.Groups[1].Value);
                    return null;
            }
        }

        /// <summary>
        /// An argument is NULL, a quoted literal, or DB_NAME().
        /// </summary>
        private string Argument(string aText)
        {
            aText = aText.Trim();
            if (aText.Equals("NULL", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            if (Regex.IsMatch(aText, @"^DB_NAME\s*\(\s*\)$", RegexOptions.IgnoreCase))
            {
                return FDatabase;
            }
            // An N-prefixed literal such as N'x' keeps its N and opening quote here, so it does
            // not equal the plain name. SQL Server reads it as the text inside the quotes.
            return aText.Trim('\'').Replace("''", "'");
        }

        /// <summary>
        /// Splits at the commas that stand outside parentheses and quotes.
        /// </summary>
        private static List<string> SplitArguments(string aText)
        {
            List<string> lParts = new List<string>();
            int lDepth = 0, lStart = 0;
            bool lQuoted = false;
            for (int i = 0; i < aText.Length; i++)
            {
                char c = aText[i];
                if (c == '\'') lQuoted = !lQuoted;
                else if (!lQuoted && c == '(') lDepth++;
                else if (!lQuoted && c == ')') lDepth--;
                else if (!lQuoted && lDepth == 0 && c == ',')
                {
                    lParts.Add(aText.Substring(lStart, i - lStart));
                    lStart = i + 1;
                }
            }
            if (aText.Trim().Length > 0)
            {
                lParts.Add(aText.Substring(lStart));
            }
            return lParts;
        }

        /// <summary>
        /// One result set: text columns as NVARCHAR, numbers as INT; the column types follow the
        /// sample row.
        /// </summary>
        private void WriteResult(BinaryWriter aOut, string[] aNames, object[] aSample, List<object[]> aRows)
        {
            aOut.Write(C_ColMetadata);
            aOut.Write((ushort)aNames.Length);
            for (int i = 0; i < aNames.Length; i++)
            {
                aOut.Write(0u);
                aOut.Write((ushort)0x0001);
                // Only INT and NVARCHAR are sent, and a NULL in the sample makes the column
                // NVARCHAR. SQL Server returns SERVERPROPERTY as sql_variant, so a client sees a
                // different column type here.
                if (aSample[i] is int)
                {
                    aOut.Write(new byte[] { 0x26, 4 });
                }
                else
                {
                    aOut.Write((byte)0xE7);
                    aOut.Write((ushort)8000);
                    aOut.Write(C_Collation);
                }
                WriteBVarChar(aOut, aNames[i] ?? "");
            }
            foreach (object[] lRow in aRows)
            {
                aOut.Write(C_Row);
                for (int i = 0; i < lRow.Length; i++)
                {
                    if (aSample[i] is int)
                    {
                        aOut.Write((byte)4);
                        aOut.Write((int)lRow[i]);
                    }
                    else if (lRow[i] == null)
                    {
                        aOut.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] lValue = Encoding.Unicode.GetBytes(lRow[i].ToString());
                        aOut.Write((ushort)lValue.Length);
                        aOut.Write(lValue);
                    }
                }
            }
            WriteDone(aOut, C_DoneCount, 0xC1, aRows.Count);
        }

        private void WriteError(BinaryWriter aOut, int aNumber, byte aClass, string aMessage)
        {
            byte[] lMessage = Encoding.Unicode.GetBytes(aMessage);
            byte[] lServer = Encoding.Unicode.GetBytes(FConfig.ServerName);
            aOut.Write(C_Error);
            aOut.Write((ushort)(4 + 1 + 1 + 2 + lMessage.Length + 1 + lServer.Length + 1 + 4));
            aOut.Write(aNumber);
            aOut.Write((byte)1);
            aOut.Write(aClass);
            aOut.Write((ushort)(lMessage.Length / 2));
            aOut.Write(lMessage);
            aOut.Write((byte)(lServer.Length / 2));
            aOut.Write(lServer);
            aOut.Write((byte)0);
            aOut.Write(1);
        }

        private static void WriteEnvChange(BinaryWriter aOut, byte aType, string aNew, string aOld)
        {
            aOut.Write(C_EnvChange);
            aOut.Write((ushort)(1 + 1 + 2 * aNew.Length + 1 + 2 * aOld.Length));
            aOut.Write(aType);
            WriteBVarChar(aOut, aNew);
            WriteBVarChar(aOut, aOld);
        }

        private static void WriteDone(BinaryWriter aOut, ushort aStatus, ushort aCommand, long aRowCount)
        {
            aOut.Write(C_Done);
            aOut.Write(aStatus);
            aOut.Write(aCommand);
            aOut.Write(aRowCount);
        }

        private static void WriteBVarChar(BinaryWriter aOut, string aText)
        {
            aOut.Write((byte)aText.Length);
            aOut.Write(Encoding.Unicode.GetBytes(aText));
        }

        private static void WriteBigEndian16(BinaryWriter aOut, int aValue)
        {
            aOut.Write((byte)(aValue >> 8));
            aOut.Write((byte)aValue);
        }
    }
}
