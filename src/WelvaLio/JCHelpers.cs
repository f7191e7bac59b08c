/*
 * Rebuilds objects from XML by reflection. DeSerialize walks an XmlTextReader and matches each
 * child element name to a public field or property of the target object. It then sets that member,
 * converting the element's text according to the member's type. Nested class members and the
 * listed array types are handled by recursive calls; array items are cut out of the stream with
 * ReadOuterXml and re-read through fresh readers, one per item. The object passed in is filled in
 * place and also returned, so callers may ignore the result. GetMyVersion separately formats the
 * executing assembly's version.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using System.Xml.Serialization;

using IxroRia;
using WelvaLio.com.welvalio;



namespace WelvaLio
{
    /// <summary>
    /// Has only static members; the public constructor creates an instance that holds no state.
    /// </summary>
    public class JCHelpers
    {
        /// <summary>
        /// Used to Serialize and DeSerialize our data structures, to load and save objects.
        /// I've been through every other option, and Xml was still the best alternative.
        /// Redundant and inefficient, but it's very robust, and easy to extend.
        /// </summary>

        #region "Serialization Routines"

        public JCHelpers()
            : base() { }

        /// <summary>
        /// Builds a three-part version string from the executing assembly's version and drops the
        /// revision part.
        /// </summary>
        public static string GetMyVersion()
        {
            // Return the Version, which is in AssemblyInfo.cs
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major + "." + version.Minor + "." + version.Build;
        }

        #region "DeSerializes"

        /// <summary>
        /// Fills MyValue starting from the node the reader is on and returns that same object. It
        /// reads until the end tag whose name matches the starting node's name, or to the end of
        /// input. When called on a fresh reader, as Load does, no end tag carries the starting
        /// name, so reading runs to the end of the stream.
        /// </summary>
        public static object DeSerialize(XmlTextReader reader, object MyValue)
        {
            // A null target gives no type to reflect over, so null is returned without touching
            // the reader.
            if (MyValue == null) { return null; }
            ///
            /// RECURSIVELY deserialize an immprted node (with sub nodes) and return the
            /// structre that was loaded (at the same lelel as the caller)
            /// 
            /// Note - I assume there is one root document, and the elements start at the second level.
            ///        also, that all elements starting at the second level are valid data structs.
            

            string calledname = reader.Name;
            // Member lookups below use the runtime type of the object passed in, not its declared
            // type.
            Type TypeID = MyValue.GetType();
            // DoRead is cleared after each ReadOuterXml, because that call already leaves the
            // reader on the node after the consumed element. Reading again would skip that node.
            bool DoRead = true;
            object objResult = MyValue;

            // Each pass advances one node unless DoRead was cleared; text, comments and the
            // closing tags of members fall through without action.
            while (true)
            {
                if (DoRead == true && reader.Read() == false) { break; }
                DoRead = true;
                // Stops at the closing tag of the element this call started on, which keeps a
                // recursive call from consuming its parent's later siblings.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == calledname) { break; }
                //
                if (reader.NodeType == XmlNodeType.Element)
                {   // only interested in the OPENING tags
                    // An element named like the target type, such as the root element of the
                    // top-level object, is stepped into rather than treated as a member.
                    if (reader.Name == TypeID.Name.ToString()) { continue; }    // skip the parents open tag "<messages>"

                    // Empty elements carry no value, so the member keeps whatever the object
                    // already held.
                    if (!reader.IsEmptyElement)
                    {   // is empty when it looks like this "<element test />"
                        XmlTextReader currentReader;

                        // got a potential match for data reference
                        string tName = reader.Name;

                        // Any exception while converting or assigning one member is swallowed by
                        // the empty catch at the end. That member stays unchanged and the loop
                        // continues from wherever the reader stopped.
                        try
                        {
                            // try to set the value - check Properties & Fields
                            PropertyInfo mP = null;
                            Type MyType;
                            // Public fields are tried before public properties, so a field and a
                            // property of the same name resolve to the field. fi and mP together
                            // record which one is assigned at the end.
                            FieldInfo fi = TypeID.GetField(tName);
                            if (fi != null)
                            { MyType = fi.FieldType; }
                            else
                            {
                                mP = TypeID.GetProperty(tName);
                                // An element with no matching member is not consumed here, so the
                                // loop goes on to read its child nodes.
                                if (mP == null) { continue; }       // Property not found
                                MyType = mP.PropertyType;
                            }


                            // Arrays are dispatched on the full type name with its [] suffix.
                            if (MyType.IsArray)
                            { // ARRAYS
                                // is it an array of known type?

                                String[] parts;
                                int count = 0;
                                string NW = "";

                                switch (MyType.ToString())
                                {
                                    // Each object-array case follows the same steps. It captures
                                    // the member's whole XML with ReadOuterXml, counts the item
                                    // elements with a throwaway reader and sizes the array. It
                                    // then reads the items from a second reader over the same text
                                    // and deserializes each into a new instance.
                                    case "IxroRia.JCScoresRecord[]":
                                        /// 
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        // The captured text is parsed as an element fragment, so
                                        // it needs no XML declaration or document root of its own.
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[1];
                                        parts[0] = "JCScoresRecord";
                                        // The count decides the array length; items are then
                                        // fetched exactly that many times.
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        JCScoresRecord[] scores = new JCScoresRecord[count];

                                        // A second reader is needed because counting consumed the
                                        // first one.
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            // Each item's XML comes back as an object, is turned
                                            // into text with JCh.CStr and is wrapped in its own
                                            // reader so the recursive call reads only that item.
                                            XmlTextReader UseThis = new XmlTextReader(JCh.CStr(JCh.JCXMLGetNext(currentReader, parts, 2)), XmlNodeType.Element, null);
                                            // The recursive call fills the fresh instance in
                                            // place; its return value is that same instance, cast
                                            // back to the element type.
                                            scores[i] = (JCScoresRecord)DeSerialize(UseThis, new JCScoresRecord());
                                        }

                                        // The finished array replaces the member's value as a
                                        // whole; nothing from an earlier array is kept.
                                        if (fi != null) { fi.SetValue(objResult, scores); }
                                        else if (mP != null) { mP.SetValue(objResult, scores, null); }
                                        break;

                                    // Same steps as the score-record case, with PJPlayer items.
                                    case "WelvaLio.PJPlayer[]":
                                        /// 
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[1];
                                        parts[0] = "PJPlayer";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        PJPlayer[] players = new PJPlayer[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            XmlTextReader UseThis = new XmlTextReader(JCh.CStr(JCh.JCXMLGetNext(currentReader, parts, 2)), XmlNodeType.Element, null);
                                            players[i] = (PJPlayer)DeSerialize(UseThis, new PJPlayer());
                                        }

                                        if (fi != null) { fi.SetValue(objResult, players); }
                                        else if (mP != null) { mP.SetValue(objResult, players, null); }
                                        break;

                                    // Same steps, with TileSetBitmap items.
                                    case "WelvaLio.com.welvalio.TileSetBitmap[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[1];
                                        parts[0] = "TileSetBitmap";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        TileSetBitmap[] BitmapDetails = new TileSetBitmap[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            XmlTextReader UseThis = new XmlTextReader(JCh.CStr(JCh.JCXMLGetNext(currentReader, parts, 2)), XmlNodeType.Element, null);
                                            BitmapDetails[i] = (TileSetBitmap)DeSerialize(UseThis, new TileSetBitmap());
                                        }

                                        if (fi != null) { fi.SetValue(objResult, BitmapDetails); }
                                        else if (mP != null) { mP.SetValue(objResult, BitmapDetails, null); }
                                        break;

                                    // Same steps, with TileSetSounds items.
                                    case "WelvaLio.com.welvalio.TileSetSounds[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[1];
                                        parts[0] = "TileSetSounds";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        TileSetSounds[] SoundDetails = new TileSetSounds[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            XmlTextReader UseThis = new XmlTextReader(JCh.CStr(JCh.JCXMLGetNext(currentReader, parts, 2)), XmlNodeType.Element, null);
                                            SoundDetails[i] = (TileSetSounds)DeSerialize(UseThis, new TileSetSounds());
                                        }

                                        if (fi != null) { fi.SetValue(objResult, SoundDetails); }
                                        else if (mP != null) { mP.SetValue(objResult, SoundDetails, null); }
                                        break;

                                    // Same steps, with LevelDefinitions items.
                                    case "WelvaLio.com.welvalio.LevelDefinitions[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[1];
                                        parts[0] = "LevelDefinitions";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        LevelDefinitions[] LevelDetails = new LevelDefinitions[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            XmlTextReader UseThis = new XmlTextReader(JCh.CStr(JCh.JCXMLGetNext(currentReader, parts, 2)), XmlNodeType.Element, null);
                                            LevelDetails[i] = (LevelDefinitions)DeSerialize(UseThis, new LevelDefinitions());
                                        }

                                        if (fi != null) { fi.SetValue(objResult, LevelDetails); }
                                        else if (mP != null) { mP.SetValue(objResult, LevelDetails, null); }
                                        break;

                                    /// ARRAYS OF PRIMATIVES
                                    case "System.Int32[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        // Items may be written under either the type's framework
                                        // name or its C# keyword, so both names are counted and
                                        // matched.
                                        parts = new String[2];
                                        parts[0] = "Int32";
                                        parts[1] = "int";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        int[] MyValues = new int[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            // Here the returned value is converted directly with
                                            // JCh.CInt rather than parsed again as an element.
                                            Object FoundMe = JCh.JCXMLGetNext(currentReader, parts, 0);
                                            // If fewer items are found than were counted, the loop
                                            // ends early and the remaining entries stay 0.
                                            if (FoundMe == null) { break; }
                                            MyValues[i] = JCh.CInt(FoundMe);
                                        }

                                        if (fi != null) { fi.SetValue(objResult, MyValues); }
                                        else if (mP != null) { mP.SetValue(objResult, MyValues, null); }
                                        break;

                                    case "System.Int64[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[2];
                                        parts[0] = "Int64";
                                        parts[1] = "long";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        long[] MyLngs = new long[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            Object FoundMe = JCh.JCXMLGetNext(currentReader, parts, 0);
                                            if (FoundMe == null) { break; }
                                            // Longs are converted with JCh.CLng; running short of
                                            // items leaves trailing zeros.
                                            MyLngs[i] = JCh.CLng(FoundMe);
                                        }

                                        if (fi != null) { fi.SetValue(objResult, MyLngs); }
                                        else if (mP != null) { mP.SetValue(objResult, MyLngs, null); }
                                        break;

                                    case "System.String[]":
                                        ///
                                        NW = reader.ReadOuterXml();
                                        DoRead = false;
                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);

                                        parts = new String[2];
                                        parts[0] = "String";
                                        parts[1] = "string";
                                        count = JCh.JCXMLCountElements(currentReader, parts);

                                        String[] MyStr = new String[count];

                                        currentReader = new XmlTextReader(NW, XmlNodeType.Element, null);
                                        for (Int32 i = 0; i < count; i++)
                                        {
                                            Object FoundMe = JCh.JCXMLGetNext(currentReader, parts, 0);
                                            // Running short here leaves the trailing entries null.
                                            if (FoundMe == null) { break; }
                                            MyStr[i] = JCh.CStr(FoundMe);
                                        }

                                        if (fi != null) { fi.SetValue(objResult, MyStr); }
                                        else if (mP != null) { mP.SetValue(objResult, MyStr, null); }
                                        break;

                                    // Byte arrays are stored as one Base64 text node inside the
                                    // element rather than as item elements.
                                    case "System.Byte[]":
                                        ///
                                        reader.Read();      /// next should be a node, or nothing
                                        string OBase64 = reader.Value;
                                        // Text that is not valid Base64 makes FromBase64String
                                        // throw, which the outer catch absorbs. An empty Value,
                                        // for example when the Read lands on an end tag, leaves
                                        // the member as it was.
                                        if (OBase64.Length > 0)
                                        {
                                            // Is Base64 Encoded String
                                            Byte[] OrigData = Convert.FromBase64String(OBase64);

                                            if (fi != null) { fi.SetValue(objResult, OrigData); }
                                            else if (mP != null) { mP.SetValue(objResult, OrigData, null); }
                                        }
                                        break;

                                    // Any other array type is ignored, and since no ReadOuterXml
                                    // was done, the loop then reads into that element's children.
                                    default:
                                        break;
                                }
                            }
                            else if (MyType.IsClass)
                            {
                                // CLASS REFERENCES

                                if (MyType.FullName.Equals("System.String"))
                                {
                                    //// is a normal .Net known primitive String ///
                                    reader.Read();      /// next should be a node, or nothing
                                    // For <Name>abc</Name> the Read lands on the text node and
                                    // objStr becomes "abc".
                                    String objStr = reader.Value;
                                    if (fi != null) { fi.SetValue(objResult, objStr); }
                                    else if (mP != null) { mP.SetValue(objResult, objStr, null); }
                                }
                                else
                                {
                                    /// RECURSIVE
                                    object obj = MyType.Assembly.CreateInstance(MyType.FullName);
                                    // CreateInstance needs a public parameterless constructor on
                                    // MyType. The nested call starts on the member's element, so
                                    // it stops at that member's end tag. obj is filled in place,
                                    // which is why the return value is not used.
                                    DeSerialize(reader, obj);
                                    if (fi != null) { fi.SetValue(objResult, obj); }
                                    else if (mP != null) { mP.SetValue(objResult, obj, null); }
                                }
                            }
                            else
                            {
                                ///
                                /// *** Known VALUE TYPES FOUND HERE! ***
                                ///

                                // Primitive or struct
                                object RetVal = null;
                                Object StringVal = "";
                                // Value types are read from the single text node inside the
                                // element, as strings are.
                                reader.Read();          /// next should be a node, or nothing
                                StringVal = reader.Value;
                                // A few types need custom parsing; the rest go through
                                // Convert.ChangeType.
                                switch (MyType.ToString())
                                {
                                    #region special values PATCH in switch form

                                    // Enum values are recognised by comparing the text with
                                    // JCh.CStr of each listed member; text matching none leaves
                                    // RetVal null.
                                    case "WelvaLio.GameStatusFlags":
                                        if (StringVal.ToString() == JCh.CStr(GameStatusFlags.GAMERUNS)) { RetVal = GameStatusFlags.GAMERUNS; }
                                        else if (StringVal.ToString() == JCh.CStr(GameStatusFlags.GAMEENDING)) { RetVal = GameStatusFlags.GAMEENDING; }
                                        else if (StringVal.ToString() == JCh.CStr(GameStatusFlags.GAMEPAUSED)) { RetVal = GameStatusFlags.GAMEPAUSED; }
                                        else if (StringVal.ToString() == JCh.CStr(GameStatusFlags.GAMESTART)) { RetVal = GameStatusFlags.GAMESTART; }
                                        else if (StringVal.ToString() == JCh.CStr(GameStatusFlags.GAMEMPSTART)) { RetVal = GameStatusFlags.GAMESTART; }
                                        break;

                                    // The game mode enum is matched by the same text comparison.
                                    case "WelvaLio.GameModis":
                                        if (StringVal.ToString() == JCh.CStr(GameModis.PL_CHALL)) { RetVal = GameModis.PL_CHALL; }
                                        else if (StringVal.ToString() == JCh.CStr(GameModis.PL_SOLIT)) { RetVal = GameModis.PL_SOLIT; }
                                        else if (StringVal.ToString() == JCh.CStr(GameModis.PL_TOURN)) { RetVal = GameModis.PL_TOURN; }
                                        break;

                                    // The hex text is parsed in base 16 into one ARGB int. For
                                    // example, FF051B46 gives alpha 255, red 5, green 27 and blue
                                    // 70, the default back colour in PJEngineDefaults.
                                    case "System.Drawing.Color":
                                        // a Color is stored as a hex ARGB value
                                        Color TestMe = Color.FromArgb(Convert.ToInt32(JCh.CStr(StringVal), 16));
                                        // ChangeType hands back the Color unchanged here, because
                                        // it already has the target type.
                                        RetVal = Convert.ChangeType(TestMe,
                                                                    MyType);
                                        break;

                                    #endregion
                                    default:
                                        // Other value types such as bool, int and float are parsed
                                        // from text by Convert.ChangeType using the current
                                        // culture. An enum type not listed above, or badly
                                        // formatted text, throws, and the member stays unchanged
                                        // via the outer catch.
                                        RetVal = Convert.ChangeType(StringVal,
                                                                    MyType);
                                        break;
                                }  // end switch

                                // commit value
                                if (fi != null) { fi.SetValue(objResult, RetVal); }
                                else if (mP != null) { mP.SetValue(objResult, RetVal, null); }
                            }
                        }
                        catch { }
                    }  // !reader.IsEmptyElement
                }  // NodeType=Element
            }  // while=true
            // objResult is the same object that was passed in, now updated.
            return objResult;
        }

        #endregion

        #endregion

    }
}
