/*
 * Static helpers for a program that calls sndPlaySound in coredll.dll. They play sounds from
 * memory, turn objects to and from XML by reflection over public fields and properties, and read
 * values from XML readers. They also convert loosely typed values, split comma-delimited text,
 * compare date strings, copy objects and hand out a periodically reseeded Random. Serialize writes
 * one element per member through SerialLoop. DeSerialize walks a reader back through such
 * elements, matching each element name to a field first and then to a property. For arrays it
 * parses the copied XML again with JCXMLCountElements and JCXMLGetNext. The only shared state is
 * the sound pin and the Random pair.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

namespace IxroRia
{
	/// <summary>
	/// Every member shown is static, so the class is used without an instance.
	/// </summary>
	public class JCh
	{
		// >>>>>>>>>>>>>>>>>>>>>>>  API Calls

		// Sound constants...
		[Flags()]
		public enum SoundFlags
		{
			SND_SYNC            = 0x00000000,  /* play synchronously (default) */
			SND_ASYNC           = 0x00000001,  /* play asynchronously */
			SND_NODEFAULT       = 0x00000002,  /* silence (!default) if sound not found */
			SND_MEMORY          = 0x00000004,  /* pszSound points to a memory file */
			SND_LOOP            = 0x00000008,  /* loop the sound until next sndPlaySound */
			SND_NOSTOP          = 0x00000010,  /* don't stop any currently playing sound */
			SND_NOWAIT          = 0x00002000,  /* don't wait if the driver is busy */
			SND_ALIAS           = 0x00010000,  /* name is a registry alias */
			/// <summary>
			/// Some values combine other flags: SND_ALIAS_ID is SND_ALIAS (0x00010000) plus
			/// 0x00100000, and SND_RESOURCE contains the SND_MEMORY bit 0x4.
			/// </summary>
			SND_ALIAS_ID        = 0x00110000,  /* alias is a predefined ID */
			SND_FILENAME        = 0x00020000,  /* name is file name */
			SND_RESOURCE        = 0x00040004   /* name is resource name or atom */
		}

		/// <summary>
		/// Both overloads bind to the same native entry point; this one passes a file name or
		/// alias, while the byte[] overload below passes the sound image itself for use with
		/// SND_MEMORY.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "sndPlaySound", CharSet = CharSet.Unicode)]
		public static extern bool sndPlaySound(
			string lpszSoundname,			// registered sound or filename
			SoundFlags sf					// flags for playback
			);

		[DllImport("coredll.dll", EntryPoint = "sndPlaySound", CharSet = CharSet.Unicode)]
		public static extern bool sndPlaySound(
			byte[] buffer,					// sound data in memory
			SoundFlags sf					// flags for playback
			);

		// <<<<<<<<<<<<<<<<<<<<<<<  API Calls


		// an asynchronous sound is read after the call: its buffer stays pinned until the next sound
		private static GCHandle soundPin;

		/// <summary>
		/// Pins the new buffer before the call and releases the previous pin only afterwards,
		/// because asynchronous playback keeps reading memory after sndPlaySound returns; the most
		/// recent buffer stays pinned until the next PlaySound call.
		/// </summary>
		public static bool PlaySound(byte[] buffer)
		{
			GCHandle lastPin = soundPin;
			soundPin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
			bool ret = sndPlaySound(buffer,SoundFlags.SND_ASYNC | SoundFlags.SND_MEMORY);
			// On the first call lastPin is the default handle, whose IsAllocated is false, so
			// nothing is freed.
			if (lastPin.IsAllocated)
				lastPin.Free();
			return ret;
		}

		public static System.Guid NewGuid()
		{
			return System.Guid.NewGuid();
		}

	    /// <summary>
	    /// Advances the reader to the first non-empty start element with the given name, reads one
	    /// more node and returns its Value, which is the element's text; returns "" when no such
	    /// element remains, leaving the reader at the end.
	    /// </summary>
	    public static string XMLGetTagValueByName(XmlTextReader reader, string MyValue)
		{
			while (reader.Read())
			{
				if (((reader.NodeType != XmlNodeType.EndElement) && ((reader.NodeType == XmlNodeType.Element) && (!reader.IsEmptyElement && reader.Name.Equals(MyValue)))))
				{
					reader.Read();
					return reader.Value;
				}
			}
			return "";
		}

		/// <summary>
		/// Writes the object as an element named after its runtime type, with one child per public
		/// field and then per public property, e.g. class Foo { public int A = 5; public string B =
		/// "x&lt;y"; } gives
		/// &lt;Foo&gt;&lt;A&gt;5&lt;/A&gt;&lt;B&gt;x&amp;lt;y&lt;/B&gt;&lt;/Foo&gt;. Members of the
		/// object's own type, null values, NotSerialized fields and members whose read throws are
		/// skipped.
		/// </summary>
		public static string Serialize(object MyValue)
		{
			Type thetype = MyValue.GetType();

			System.Text.StringBuilder s = new System.Text.StringBuilder(512);
			s.Append("<" + thetype.Name + ">");

			object orgvalue = null;
			System.Type TType2;
			FieldInfo[] fields = MyValue.GetType().GetFields();
			FieldAttributes attrib;
			PropertyInfo[] properties;
			foreach (FieldInfo field in fields)
			{
				TType2 = field.FieldType;
				if (TType2 != thetype)
				{
					try
					{
						attrib = field.Attributes;
						if ((attrib & FieldAttributes.NotSerialized) != 0)
							continue;

						orgvalue = field.GetValue(MyValue);
						if (orgvalue == null)
							continue;

						s.Append(SerialLoop(field.Name, TType2, orgvalue));
					}
					catch {}
				}
			}
			properties = MyValue.GetType().GetProperties();
			foreach (PropertyInfo prop in properties)
			{
				TType2 = prop.PropertyType;
				if (TType2 != thetype)
				{
					try
					{
						orgvalue = prop.GetValue(MyValue,null);
						if (orgvalue == null)
							continue;

						s.Append(SerialLoop(prop.Name, TType2, orgvalue));
					}
					catch {}
				}

			}
			s.Append("</" + thetype.Name + ">");
			return s.ToString();
		}

		/// <summary>
		/// Renders one member. A byte[] becomes Base64 text inside TagName. Other arrays become one
		/// child per non-null item, named by the element type, so int[] {1,2} named Scores gives
		/// &lt;Scores&gt;&lt;Int32&gt;1&lt;/Int32&gt;&lt;Int32&gt;2&lt;/Int32&gt;&lt;/Scores&gt;.
		/// Scalars are written only when their text is non-empty.
		/// </summary>
		private static string SerialLoop(string TagName,Type Type2,object orgValue)
		{
			System.Text.StringBuilder s = new System.Text.StringBuilder(512);

			if (Type2.IsArray == true)
			{
				s.Append("<" + TagName + ">");

				object orgArray = Convert.ChangeType(orgValue,Type2,null);
				string T = "";
				try
				{
					
					if (Type2.ToString().Equals("System.Byte[]"))
					{
						// we processing a byte array such as an icon file
						byte[] barr= (byte[])orgArray;
						T = System.Convert.ToBase64String(barr,0,barr.Length);
					}
					else
					{
						// we processing a linear array for instance a JCScoresRecord
						System.Array a1 = (System.Array)orgArray;
						for (int i = 0; i < a1.Length; i++)
						{
							if (a1.GetValue(i) == null)
								continue;
							T = Type2.Name;
							// Type2.Name for an array ends in "[]", so "Int32[]" becomes "Int32".
							T = T.Substring(0, T.Length-2);
							string T2 = a1.GetValue(i).ToString(); 
							string Tbefore = "<" + T + ">";
							// An item whose ToString already begins with its own type tag, such as
							// <JCScoresRecord>, is appended as is instead of being wrapped a
							// second time.
							if ((T2.Length > T.Length + 1) && (T2.Substring(0,T.Length+2).Equals(Tbefore)))
							{
								s.Append(T2); 
							}
							else
							{
								s.Append("<" + T + ">");
								s.Append(T2);
								s.Append("</" + T + ">");
							}
							// Clearing T after each item means that, on normal completion, only
							// the byte[] branch reaches the append below with text left in T.
							T = "";
						}
					}
				}
				catch {} 

				if (T.Length>0)
					s.Append(T);

				s.Append("</" + TagName + ">");
			}
			else
			{
				string T = "";
				if (Type2.ToString().Equals("System.Drawing.Color"))
				{
					// Color is stored as hex ARGB; opaque red has ToArgb() -65536, written
					// "FFFF0000", which DeSerialize turns back with Convert.ToInt32(…, 16).
					T = ((System.Drawing.Color)orgValue).ToArgb().ToString("X");
				}
				else if (Type2 == typeof(string))
					T = System.Security.SecurityElement.Escape((string)orgValue);
				else
					T = orgValue.ToString(); 

				if (T.Length>0)
				{
					s.Append("<" + TagName + ">");
					s.Append(T);
					s.Append("</" + TagName + ">");
				}
			}
			return s.ToString();
		}

		/// <summary>
		/// Tests the current node before reading, so a reader already positioned on a matching
		/// element returns that element. Otherwise it reads forward to the first start element
		/// whose name is in MyValue. ReadWhat 1 returns inner XML, 2 returns outer XML, and any
		/// other value returns the Value of the next node. Returns null when nothing matches.
		/// Because the ReadXxx calls move past the element, repeated calls return successive
		/// matches.
		/// </summary>
		public static object JCXMLGetNext(XmlTextReader reader,string[] MyValue,int ReadWhat)
		{
			do
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					foreach (string Value in MyValue)
					{
						if (reader.Name.Equals(Value))
						{
							string myvalue = "";
							switch (ReadWhat)
							{
								case 1:
									myvalue=reader.ReadInnerXml();
									break;
								case 2:
									myvalue=reader.ReadOuterXml();
									break;
								default:
									reader.Read();
									myvalue=reader.Value;
									break;
							}
							return myvalue;
						}
					}
				}
			}
			while (reader.Read());

			return null;
		}

		/// <summary>
		/// Reads the reader to its end, so callers that still need the content must open a new
		/// reader on the same text.
		/// </summary>
		public static int JCXMLCountElements(XmlTextReader reader,string[] TagName)
		{
			int mycnt = 0;
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					foreach (string Tag in TagName)
					{
						if (reader.Name.Equals(Tag))
						{
							mycnt++;
						}
					}
				}
			}			
			return mycnt;
		}

		/// <summary>
		/// Fills MyValue in place and returns it. The loop ends at the end tag of whatever element
		/// the reader sits on at entry. A fresh reader has an empty Name, so reading then runs to
		/// the end of the input. Element names that match no field or property are ignored, and a
		/// failure on one member only skips that member.
		/// </summary>
		public static object DeSerialize(XmlTextReader reader,object MyValue)
		{
			if (MyValue == null)
				return null;

			XmlTextReader r2;

			string ELName = reader.Name;
			Type thetype = MyValue.GetType();
			
			// doread is cleared after ReadOuterXml, which already leaves the reader on the node
			// after the array; reading again there would skip that node.
			bool doread = true;

			object ret = MyValue;
			while (true)
			{
				if (doread == true)
					if (reader.Read()==false)
					break;
				doread = true;

				if ((reader.NodeType == XmlNodeType.EndElement) && (reader.Name == ELName))
					break;

				if (reader.NodeType == XmlNodeType.Element)
				{
					// The wrapper element named after the type is stepped into, not treated as a
					// member.
					if (reader.Name == thetype.Name)
						continue;

					// Empty elements such as <A/> are skipped, so the member keeps its current
					// value.
					if (reader.IsEmptyElement==false)
					{
						string memberName = reader.Name;
						try
						{
							PropertyInfo prop=null;
							Type TType2;
							FieldInfo field=thetype.GetField(memberName);
							if (field != null)
							{
								TType2 = field.FieldType;
							}
							else
							{
								prop = thetype.GetProperty(memberName);
								if (prop == null)
									continue;
								TType2 = prop.PropertyType;
							}

							if(TType2.IsArray == true)
							{
								// Array types not listed below leave the member unchanged, and the
								// loop then walks on into their child elements.
								if (TType2.IsClass == true)
								{
									int arraycnt=0;
									string innerString = "";
									switch (TType2.ToString())
									{
										// Each record's outer XML is fed to its own reader and
										// deserialized recursively. That reader starts with an
										// empty Name, and the record's <JCScoresRecord> wrapper is
										// skipped as the type-name element.
										case "IxroRia.JCScoresRecord[]":
											innerString = reader.ReadOuterXml();
											doread=false;
											// The null parser context lets XmlTextReader parse the
											// copied XML as a standalone element fragment.
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);
											arraycnt = JCXMLCountElements(r2,new string[]{"JCScoresRecord"});
											JCScoresRecord[] r2v = new JCScoresRecord[arraycnt];
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);

											for (int j=0; j < arraycnt; j++)
											{
												XmlTextReader rr2 = new XmlTextReader(CStr(JCXMLGetNext(r2,new string[]{"JCScoresRecord"},2)), XmlNodeType.Element,null);
												r2v[j] = (JCScoresRecord)DeSerialize(rr2,new JCScoresRecord());

											}
											if (field != null)
												field.SetValue(ret,r2v);
											else if (prop != null)
												prop.SetValue(ret,r2v,null);
											break;
										case "System.Int32[]":
											innerString = reader.ReadOuterXml();
											doread=false;
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);
											arraycnt = JCXMLCountElements(r2,new string[]{"Int32","int"});
											int[] iarr = new int[arraycnt];
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);

											for (int j=0; j < arraycnt; j++)
											{
												// If fewer values are found than were counted, the
												// remaining slots stay 0.
												object V1 = JCXMLGetNext(r2,new string[]{"Int32","int"},0); 
												if (V1 == null)
													break;
												iarr[j]=CInt(V1);
											}
											if (field != null)
												field.SetValue(ret,iarr);
											else if (prop != null)
												prop.SetValue(ret,iarr,null);
											break;
										case "System.Int64[]":
											innerString = reader.ReadOuterXml();
											doread=false;
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);
											arraycnt = JCXMLCountElements(r2,new string[]{"Int64","long"});
											long[] larr = new long[arraycnt];
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);

											for (int k=0; k<arraycnt; k++)
											{
												object V2 = JCXMLGetNext(r2,new string[]{"Int64","long"},0); 
												if (V2 == null)
													break;
												larr[k] = CLng(V2);
											}
											if (field != null)
												field.SetValue(ret,larr);
											else if (prop != null)
												prop.SetValue(ret,larr,null);
											break;
										case "System.String[]":
											innerString = reader.ReadOuterXml();
											doread=false;
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);
											arraycnt = JCXMLCountElements(r2,new string[]{"String","string"});
											string[] sarr = new string[arraycnt];
											r2 = new XmlTextReader(innerString, XmlNodeType.Element,null);

											for (int l=0; l<arraycnt; l++)
											{
												object V3 = JCXMLGetNext(r2,new string[]{"String","string"},0); 
												if (V3 == null)
													break;
												sarr[l] = CStr(V3);
											}
											if (field != null)
												field.SetValue(ret,sarr);
											else if (prop != null)
												prop.SetValue(ret,sarr,null);
											break;
										case "System.Byte[]":
											// For byte[] the next node is the Base64 text itself;
											// empty text leaves the member unchanged.
											reader.Read();
											string DT = reader.Value;
											if (DT.Length > 0)
											{
												Byte[] barr = System.Convert.FromBase64String(DT);
												if (field != null)
													field.SetValue(ret,barr);
												else if (prop != null)
													prop.SetValue(ret,barr,null);
											}
											break;
									}
								}
							}
							else
							{
								if (TType2.IsClass == true)
								{
									if (TType2.FullName.Equals("System.String"))
									{
										// The text node's Value has entities resolved, undoing the
										// SecurityElement.Escape done when serializing.
										reader.Read();
										string T = reader.Value;
										if (field != null)
											field.SetValue(ret,T);
										else if (prop != null)
											prop.SetValue(ret,T,null);
									}
									else
									{
										// A nested class is created by its full name from its own
										// assembly and filled recursively from the same reader.
										// The reader sits on the member's start tag, so the
										// recursive call stops at that member's end tag.
										object otherValue = TType2.Assembly.CreateInstance(TType2.FullName);
										DeSerialize(reader,otherValue);
										if (field != null)
											field.SetValue(ret,otherValue);
										else if (prop != null)
											prop.SetValue(ret,otherValue,null);
									}
								}
								else
								{
									object TT = null;
									// this is no array, no class
									reader.Read();
									// this must be the Value of the Element, because
									// we are in the same nest level as the Name. So we read the
									// value here...
									TT = reader.Value;
									object TT2 = null;

									switch (TType2.ToString())
									{
										case "IxroRia.DeviceTypes":
											// Only values 1 through MAX-1 are compared by their
											// names; text matching none of them leaves TT2 null.
											for (int i=1;i<(int)DeviceTypes.MAX;i++)
											{
												if (TT.ToString() == CStr((DeviceTypes)i))
												{
													TT2 = (DeviceTypes)i;
													break;
												}
											}
											break;
										case "System.Drawing.Color":
											TT2 = System.Convert.ChangeType(System.Drawing.Color.FromArgb(System.Convert.ToInt32(CStr(TT),16)),TType2,null);
											break;
										default:
											// Enums are parsed by name; other scalars go through
											// Convert.ChangeType from the text, so "5" becomes 5
											// for an Int32 member.
											if (TType2.IsEnum)
												TT2 = Enum.Parse(TType2, CStr(TT));
											else
												TT2 = System.Convert.ChangeType(TT,TType2,null);
											break;
									}

									if (field != null)
										field.SetValue(ret,TT2);
									else if (prop != null)
										prop.SetValue(ret,TT2,null);

								}
							}
						}
						catch
						{
						}
					}
				}
			}
			return ret;
		}

		public static int GetOSVer()
		{
			// returns the major version number of the operating system
			return System.Environment.OSVersion.Version.Major;
		}

		/// <summary>
		/// Makes a shallow copy: fields and properties are paired by position, which holds because
		/// both objects must have the same type. References are shared, read-only properties are
		/// skipped, and a null Target is first created through the parameterless constructor.
		/// Returns false when the types differ.
		/// </summary>
		public static bool Clone(object ToClone,ref object Target)
		{
			if (Target==null)
				Target = Activator.CreateInstance(ToClone.GetType());
			else if (ToClone.GetType() != Target.GetType())
				return false;

			FieldInfo[] tarFields = Target.GetType().GetFields();
			int i = 0;
			foreach (FieldInfo field in ToClone.GetType().GetFields())
			{
				tarFields[i].SetValue(Target, field.GetValue(ToClone));
				i++;
			}
			PropertyInfo[] tarProperties = Target.GetType().GetProperties();
			i = 0;
			foreach (PropertyInfo prop in ToClone.GetType().GetProperties())
			{
				if (tarProperties[i].CanWrite)
					tarProperties[i].SetValue(Target, prop.GetValue(ToClone,null),null);
				i++;
			}
			return true;
		}

		public static bool IsLaterThan(string dateA, string dateB)
		{
			// check if dateA is later than dateB
			// returns false if format not valid

			bool result;

			// An empty dateA is never later, even when dateB is also empty; an empty dateB loses
			// to any non-empty dateA, even one that would not parse.
			if (dateA.Length == 0)
				return false;

			if (dateB.Length == 0)
				return true;
 
			result = false;
			try
			{
				if (DateTime.Compare(DateTime.Parse(dateA), DateTime.Parse(dateB))>0)
					result = true;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Removes every newline, carriage return and tab, so "a\tb\r\n" becomes "ab".
		/// </summary>
		public static string StripIllegalChars(string iStr)
		{
   			if (iStr.Length == 0)
				return "";

			string ret;

			ret = iStr.Replace("\n","");
			ret=ret.Replace("\r","");
			ret=ret.Replace("\t","");
			return ret;
		}

		public static string GetCurrentDirectory()
		{
			// The directory is taken from the file path of the executing assembly's first module.
			return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		} 
 
		/// <summary>
		/// Returns the zero-based pos-th comma-separated field, ignoring commas inside double
		/// quotes. For a,"b,c",d with pos 1, the first loop stops at index 1 and the second scans
		/// from 2 to the comma at 7. That gives "b,c" in quotes, and the quotes are then removed,
		/// leaving b,c. A string without commas returns whole for pos 0.
		/// </summary>
		public static string GetFldEntry(int pos, string sValue)
		{
			// simulates an old access or clipper function which retrieves a specific delimited field entry
			if (sValue ==null || sValue.Length == 0)
				return "";

			int fldpos =0;
			int f1 = 0;
			int fnr;
			int InQuotes = 0;

			for (fnr = 0; fnr < sValue.Length; fnr ++)
			{
				if (String.Compare(sValue.Substring(fnr,1),"\"",true)==0)
					InQuotes=1-InQuotes;
				 
				if (String.Compare(sValue.Substring(fnr,1),",",true)==0 && InQuotes == 0)
					break;
			}
			// InQuotes carries over from the first scan, so quoting state stays consistent across
			// fields. Asking past the last field ends with f1 equal to fnr, which yields "".
			while (fnr >= 0 && fldpos < pos)
			{ 
				fnr ++;
				f1 = fnr;
				while (fnr < sValue.Length && (String.Compare(sValue.Substring(fnr,1),",",true)!=0 || InQuotes == 1)) 
				{
					if (String.Compare(sValue.Substring(fnr,1),"\"",true)==0)
						InQuotes=1-InQuotes;
			
					fnr ++; 
				}
				fldpos ++;
			}
			string ret;
			if (fldpos != pos)
			{
				ret = "";
			}
			else
			{
				// A leading comma leaves fnr at 0 for field 0. Moving fnr past the end makes the
				// bounds test below fail, so ",x" with pos 0 gives "".
				if (fnr < 1)
					fnr = sValue.Length+1;
			}
			if (fnr > f1 && f1 + (fnr - f1) <= sValue.Length)
			{
				ret = sValue.Substring(f1,fnr-f1);
				ret = StripIllegalChars(ret);
				ret = ret.Trim();
				// numeric entries can be inside quotes, e.g. "1" instead of 1,
				// which would cause numeric conversion problems
				if (ret.Length > 1)
				{
					// One pair of surrounding quotes is removed, so "12" in quotes becomes 12.
					if (String.Compare(ret.Substring(0,1),"\"",true) == 0 && String.Compare(ret.Substring(ret.Length-1,1),"\"",true)==0 )
						ret = ret.Substring(1,ret.Length-2);
				}
			}
			else
			{
				ret = "";
			}
			return ret;
		}

		/// <summary>
		/// Null, empty text, or anything Convert.ToInt64 rejects (for example "abc" or an
		/// out-of-range value) returns 0 instead of throwing.
		/// </summary>
		public static long CLng(object inObj)
		{
			if (inObj == null)
				return 0;
			else  if( inObj.ToString().Length == 0)
				return 0;

			long ret = 0;
			try 
			{
				ret = Convert.ToInt64(inObj); 
			}
			catch (Exception) 
			{
				ret = 0; 
			}
			return ret;
		}

		/// <summary>
		/// Same rules as CLng for Int32: "3000000000" overflows and returns 0, and a double 2.5 is
		/// rounded by Convert to 2.
		/// </summary>
		public static int CInt(object inObj)
		{
			if (inObj == null)
				return 0;
			else  if( inObj.ToString().Length == 0)
				return 0;
			
			int ret = 0;
			try 
			{
				ret = Convert.ToInt32(inObj); 
			}
			catch (Exception) 
			{
				ret = 0; 
			}
			return ret;
		}

		public static string CStr(object inObj)
		{
			if (inObj == null)
				return "";
			else
				return inObj.ToString();
		}
	    
		//-----------------------------**************------------------------------

		private static System.Random rnd = new System.Random();
		/// <summary>
		/// rndTick marks when rnd was last replaced.
		/// </summary>
		private static int rndTick=System.Environment.TickCount;

		/// <summary>
		/// Returns the shared generator, but replaces it with a new time-seeded Random once more
		/// than 5000 ms have passed since the last replacement.
		/// </summary>
		public static System.Random Rnd
		{
			get 
			{	

				int l = System.Environment.TickCount - rndTick;

				if (l > 5000) 
				{
					rndTick=System.Environment.TickCount;
					rnd = new Random();
				}
				return rnd;
			}
		}

		/// <summary>
		/// Shell execution lets a document or package path open in whatever handler is registered
		/// for it; the call does not wait for the started process.
		/// </summary>
		public static void StartInstaller(string PathToApp)
		{
			System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
			psi.FileName = PathToApp;
			psi.UseShellExecute = true;
			System.Diagnostics.Process.Start(psi);
		}

	}
}
