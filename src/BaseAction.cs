/*
 * Gathers shared static helpers. BaseAction turns a GameObject's place in the scene hierarchy into
 * a slash path, resolves "/"-prefixed relative paths against it, and loads or saves PNG and JPG
 * textures. VOEventData and BaseEvent carry a three-string event to every subscriber of one static
 * delegate. DataUtilities parses and builds ";"-separated strings into vectors, quaternions,
 * colors, indexes and relational conditions. Texture reads look in the persistent data folder
 * before streaming assets, while writes go only to persistent data. A receiver sees an event only
 * if it subscribed to OnMessageEvent before ExecuteEvent runs, and diagnostic output depends on
 * VOApplication flags and its DebugMessage method.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;

namespace Voyager
{
    //--------------------------------------------------------------
    //      BASE CLASS FOR CONSTRUCTING PATHS
    //--------------------------------------------------------------
    public static class BaseAction
    {
        //--------------------------------------------------------------------------
        //     Constructs the full path of a GameObject in the hierarchy
        //     Example: "My/Full/Game/Object/Hiearachy/Path"
        //--------------------------------------------------------------------------
        public static string GetPath(GameObject p_gameObject)
        {
            // Walks upward from the object's own transform, prepending each parent name. For C
            // under B under A the builder goes "C", then "B/C", then "A/B/C". A root object yields
            // just its own name.
            Transform _childTransform = p_gameObject.transform;
            StringBuilder _path = new StringBuilder(p_gameObject.name);
            while (_childTransform.parent != null)
            {
                _path.Insert(0, _childTransform.parent.name + "/");
                _childTransform = _childTransform.parent;
            }
            return _path.ToString();
        }

        //--------------------------------------------------------------------------
        //    Apply downPath Expression to Full Path in Hierarchy
        //    Full Path in Hierarchy: "My/Full/Game/Object/Hiearachy/Path";
        //    A downPath without leading slash is returned as it is.
        //    More Examples:
        //    1) "/child"           => "My/Full/Game/Object/Hiearachy/Path/child";
        //    2) "//brother"        => "My/Full/Game/Object/Hiearachy/brother";
        //    3) "///uncle"         => "My/Full/Game/Object/uncle";
        //    4) "/"                => "My/Full/Game/Object/Hiearachy/Path";
        //    5) "//"               => "My/Full/Game/Object/Hiearachy";
        //--------------------------------------------------------------------------
        public static string GetAbsolutPath(GameObject p_gameObject, string p_downPath)
        {
            // The path is rebuilt from the hierarchy on every call, so a reparented object
            // resolves against its current position.
            string _fullPath = GetPath(p_gameObject);
            // An empty down-path, or an object whose full path is empty, yields an empty string
            // rather than a path.
            if (string.IsNullOrEmpty(_fullPath) || string.IsNullOrEmpty(p_downPath))
                return "";

            if (p_downPath == "/")
                return _fullPath;

            // Length is already known to be positive here. Any down-path not starting with "/" is
            // treated as already complete.
            if ((p_downPath.Length > 0) && (p_downPath.Substring(0, 1) != "/"))
                return p_downPath;

            int hardSlashes = 0;
            // Counts only the leading slashes. For "///uncle" the loop stops at index 3, so
            // hardSlashes is 3 and "uncle" is the remainder.
            for (; (hardSlashes < p_downPath.Length) && (p_downPath.Substring(hardSlashes, 1) == "/"); hardSlashes++) { }

            int _idx = 0;
            int _slashCounter = 0;
            // Counts separators in the full path, which is the object's depth below its root;
            // "A/B/C" gives 2.
            while (_fullPath.IndexOf("/", _idx) != -1)
            {
                _idx = _fullPath.IndexOf("/", _idx) + 1;
                _slashCounter++;
            }

            // One slash appends to the object's own path, so "/child" on "A/B/C" gives
            // "A/B/C/child".
            if (hardSlashes == 1)
                return (_fullPath + p_downPath);

            // Climbing above the root: with "A/B/C" (2 separators), any down-path with four or
            // more leading slashes returns just the remainder, so "////x" gives "x".
            if (hardSlashes > _slashCounter + 1)
                return p_downPath.Substring(hardSlashes, p_downPath.Length - hardSlashes);

            // Find the root path filled by n (n=hardSlashes) slashes    
            _idx = _fullPath.Length;
            // Each pass moves _idx to just before the previous separator, climbing one level per
            // extra slash. For "A/B/C" with "///x", the first pass gives 2 (before the "/" at 3)
            // and the second gives 0 (before the "/" at 1), so the kept prefix is "A".
            for (int i = hardSlashes - 1; i > 0; i--)
            {
                _idx = _fullPath.LastIndexOf("/", _idx) - 1;
            }

            // A down-path made only of slashes adds nothing, so "//" on "A/B/C" returns the parent
            // "A/B". Otherwise the remainder is rejoined with a single separator.
            string _downString = (p_downPath.Length == hardSlashes) ? "" : "/" + p_downPath.Substring(hardSlashes, p_downPath.Length - hardSlashes);

            // _idx points at the last kept character, hence the +1 in the length.
            return _fullPath.Substring(0, _idx + 1) + _downString;
        }

        //--------------------------------------------------------------------------
        //      SERIALIZE TEXTURES
        //--------------------------------------------------------------------------

        public static string LocalStoragePath(string p_fileName)
        {
            // Path.Combine joins with the platform separator. Any exception it raises, such as for
            // a null name, is logged and becomes an empty string, and File.Exists on that string
            // is false in FileExists.
            try {
                return Path.Combine(Application.persistentDataPath, p_fileName);
            }
            catch {
                Debug.Log("INVALID: Local Storage Path (" + p_fileName + ")");
                return string.Empty;
            }
        }

        /// <summary>
        /// Same contract as LocalStoragePath, rooted in the streaming assets folder instead.
        /// </summary>
        public static string StreamingAssetsPath(string p_fileName)
        {
            try {
                return Path.Combine(Application.streamingAssetsPath, p_fileName);
            }
            catch{
                Debug.Log("INVALID: Streaming Assets Path (" + p_fileName + ")");
                return string.Empty;
            }
        }

        /// <summary>
        /// Persistent data is checked first, so a file saved there by SerializeTexture shadows a
        /// same-named file in streaming assets. On a miss the out path is an empty string.
        /// </summary>
        public static bool FileExists(string p_fileName, out string p_fullPath)
        {
            if (File.Exists(LocalStoragePath(p_fileName))) {
                p_fullPath = LocalStoragePath(p_fileName);
                return true;
            }
            else if (File.Exists(StreamingAssetsPath(p_fileName))) {
                p_fullPath = StreamingAssetsPath(p_fileName);
                return true;
            }
            else {
                p_fullPath = string.Empty;
                return false;
            }

        }

        // Reads some Image file (.png or .jpg) from Persistent Data Path or Streaming Assets
        // Returns null holder if file is not found or texture cannot be loaded
        public static Texture2D DeSerializeTexture(string p_fileName, bool p_debug = false)
        {
            // _fileName receives the resolved full path from FileExists, not the short name passed
            // in.
            string _fileName;
            if (!FileExists(p_fileName, out _fileName ))
                return null;

            byte[] _bytes = File.ReadAllBytes(_fileName);
            // The 2x2 size is only a placeholder: LoadImage replaces the texture's size and
            // contents with the decoded image. When it cannot decode the bytes it returns false,
            // and null is returned.
            Texture2D _texture = new Texture2D(2, 2);
            if (!_texture.LoadImage(_bytes))
                return null;

            if (p_debug == true) VOApplication.DebugMessage("Image file deserialized from:\n" + _fileName);

            return _texture;
        }

        // Save some Image file (.png, .jpg) to Persistent Data Path
        public static bool SerializeTexture(string p_fileName, Texture2D p_texture, bool p_debug=false)
        {
            // Expects a name with a dot and a three-letter extension, so "photo.PNG" gives
            // extension "PNG" and base "photo". A ".jpeg" name yields "peg" and is rejected below,
            // and names shorter than four characters make Substring throw.
            string fileExtension = p_fileName.Substring(p_fileName.Length - 3, 3);
            string fileWithoutExtension = p_fileName.Substring(0, p_fileName.Length - 4);
            byte[] _bytes;

            if (String.Equals(fileExtension, "png", StringComparison.OrdinalIgnoreCase))
            {
                // Both encoders take the raw pixel buffer together with the texture's graphics
                // format, width and height. The extension test ignores case.
                _bytes = ImageConversion.EncodeArrayToPNG(p_texture.GetRawTextureData(), p_texture.graphicsFormat,
                    (uint)p_texture.width, (uint)p_texture.height);
            }
            else if (String.Equals(fileExtension,"jpg", StringComparison.OrdinalIgnoreCase))
            {
                _bytes = ImageConversion.EncodeArrayToJPG(p_texture.GetRawTextureData(), p_texture.graphicsFormat,
                    (uint)p_texture.width, (uint)p_texture.height);
            }
            else
            {
                if (p_debug == true) VOApplication.DebugMessage("INVALID: Textures must have .png or .jpg extension");
                return false;
            }

            // The name is rebuilt from the base and the extension as given, under persistent data.
            // WriteAllBytes replaces any existing file of that name.
            string fileName = LocalStoragePath(fileWithoutExtension + "." + fileExtension);
            File.WriteAllBytes(fileName, _bytes);

            // debugging process to log if requested
            if (p_debug == true) VOApplication.DebugMessage("Image file serialized to:\n" + fileName);

            return true;
        }
    }
    /// <summary>
    /// Three-string event payload, marked Serializable so Unity serialization can store it.
    /// </summary>
    [Serializable]
    public class VOEventData
    {
        public string eventAction;
        public string eventParameter;
        public string eventObs;
        // EventData Constructor - specific class that encapsulate three fields of an Event command
        public VOEventData(string p_action = "", string p_parm = "", string p_obs = "")
        {
            // Null arguments become the literal text "null". The fields are therefore never null,
            // and DebugData and GetSignature can concatenate them freely.
            eventAction = (p_action == null) ? "null" : p_action;
            eventParameter = (p_parm == null) ? "null" : p_parm;
            eventObs = (p_obs == null) ? "null" : p_obs;
        }

        /// <summary>
        /// Multi-line text for event debug logs, with one labelled line per field.
        /// </summary>
        public string DebugData
        {
            get { return
               "Event Action: " + eventAction +
                    "\nEvent Parameter: " + eventParameter +
                      "\nEvent Obs: " + eventObs + "\n";
            }

        }
    }

    /// <summary>
    /// A single static event: every subscriber receives every event raised through ExecuteEvent,
    /// and nothing here routes by action or target.
    /// </summary>
    public static class BaseEvent
    {
        // Event delegate and corresponding instantiation
        public delegate void MessageEvent(VOEventData p_evData);
        public static event MessageEvent OnMessageEvent;

        // Starts execution of an event from a class that implement IActionServer.
        // Event => (ActionCommand, Parameter, Target) => (p_cmd, p_parm, p_obs)
        // p_cmd - A Command encapsulated in a string. Find available game events in the documentation
        // p_parm - Command Parameters - Specific to each ActionEvent
        // p_id - Which IActionEvent will execute the Command

        // Use Case Example:
        // Using a Unity Button Component (OnClick Event)
        // "Function" ==> ActionObject script
        // "Action Name" ==> ActionEvent.Start
        // "Action Parm" ==> The Game title. Example: "Angry Birds"
        // "Action Obs" ==> The Name of the IActionEvent Component
        public static void ExecuteEvent(VOEventData p_eventData)
        {
            // Invoking a delegate with no subscribers would throw, hence the null check. Without
            // receivers the event is dropped and is logged only in debug mode.
            if (OnMessageEvent != null)
            {
                // Show receivers of the event if appDebugEvent is true
                if (VOApplication.appSingleton != null && VOApplication.appDebugEvents == true)
                {
                    // The debug listing reads each subscriber's target as an ActionObject and
                    // prints its container root's BaseName and its own BaseName as "root/name".
                    Delegate[] listeners = OnMessageEvent.GetInvocationList();
                    StringBuilder _listenerNames = new StringBuilder();

                    _listenerNames.Append("(").Append(Time.time).Append(") New Event:\n");
                    _listenerNames.Append(p_eventData.DebugData ).Append("\nReceivers: ");
                    _listenerNames.Append(listeners.Length).Append("\n");
                    foreach (var listener in listeners)
                    {
                        ActionObject _aobj = listener.Target as ActionObject;
                        _listenerNames.Append(_aobj.container.rootMOActionObject.BaseName)
                            .Append("/").Append(_aobj.BaseName).Append("\n");
                    }

                    Debug.Log(_listenerNames.ToString());
                }

                // Invoke the delegate OnMessageEvent
                OnMessageEvent(p_eventData);
            }
            else
            {
                if (VOApplication.appSingleton != null && VOApplication.appDebugEvents == true)
                    Debug.Log("Event Delegate 'OnMessageEvent' is null (no Event receiver?)");
            }
        }

        //LEGACY =====
        public static void ExecuteEvent(string p_name, string p_parm, string p_id)
        {
            // Wraps the three strings in the same VOEventData the other overload receives, so null
            // arguments also become "null".
            VOEventData _evData = new VOEventData(p_name, p_parm, p_id);

            // Debug Event Occurences
            if (VOApplication.appSingleton != null && VOApplication.appDebugEvents == true)
            {
                   // The receiver count is 0 when nobody is subscribed. Unlike the other overload,
                   // this log is written before the null check and names no receivers.
                   Debug.Log("("+Time.time.ToString()+") New Event:\n" + _evData.DebugData +
                             "\n Receivers: " + ((OnMessageEvent == null) ? 0 : OnMessageEvent.GetInvocationList().Length).ToString() + "\n");
            }

            if (OnMessageEvent != null)
                OnMessageEvent(_evData);
        }
        //==== Method Keeped as Legacy, but new method implemented (with event instead of separate parmeters)
        public static string GetSignature(VOEventData p_event)
        {
            // Joins the three fields with ";", so ("Start", "Game", "Menu") gives
            // "Start;Game;Menu", the same separator Split uses.
            return p_event.eventAction + ";" + p_event.eventParameter + ";" + p_event.eventObs;
        }

    }

   
     /// <summary>
     /// Holds no state beyond the separator constant and the operator table. Every method works
     /// only on its arguments.
     /// </summary>
     public static class DataUtilities
    {
        /// <summary>
        /// Separator shared by Split, GetStringSequence and SetElementInSequence. Split breaks on
        /// each character of this string.
        /// </summary>
        public const string stringSequenceSeparator = ";";

        // Relational Operator dictionary 
        public static Dictionary<string, RelationalOperator> relationOp = new Dictionary<string, RelationalOperator>()
               { 
                  {"!=", RelationalOperator.Different },
                  {"=", RelationalOperator.Equal },
                  {">", RelationalOperator.Greater },
                  {">=", RelationalOperator.Greaterequal },
                  {"<", RelationalOperator.Less },
                  {"<=", RelationalOperator.Lessequal },
                  {")", RelationalOperator.Contains },
                  {"(", RelationalOperator.IsContainedIn }
              };

        // Enumerated version. Uses the RelationalOperator dictionary crated above.
        public static bool GetConditionParameters(string p_condition, out string p_left, out RelationalOperator p_relation, out string p_right)
        {
            // Operators are tried in a fixed priority, not by position. Two-character tokens come
            // first so ">=" is not split at ">", and "=" is tried after ">" and "<". So "a=b>c"
            // splits at ">" into left "a=b" and right "c".
            int indexOp = p_condition.IndexOf("!=");
            int opSize = 2;
            if (indexOp == -1) { indexOp = p_condition.IndexOf(">="); opSize = 2; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf("<="); opSize = 2; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf(">"); opSize = 1; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf("<"); opSize = 1; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf("="); opSize = 1; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf(")"); opSize = 1; }
            if (indexOp == -1) { indexOp = p_condition.IndexOf("("); opSize = 1; }

            // Every token searched above is a key of relationOp, so once an operator is found the
            // lookup succeeds.
            if (indexOp != -1)
            {
                string _sOperator = p_condition.Substring(indexOp, opSize);
                if (relationOp.TryGetValue(_sOperator, out p_relation) == true)
                {
                    GetStringLeftRight(p_condition, indexOp, opSize, out p_left, out p_right);
                    return true;
                }
            }

            // With no operator present, the outputs are null, Equal and null, and false is
            // returned. Callers must check the result before using them.
            p_left = null;
            p_relation = RelationalOperator.Equal;
            p_right = null;
            return false;
        }

        public static void GetStringLeftRight(string p_source, int p_index,
            int p_middleLength, out string p_left, out string p_right)
        {
            // Operands are not trimmed: "hp >= 5" gives left "hp " and right " 5", which matters
            // for the string comparisons in EvaluateExpression.
            p_left = p_source.Substring(0, p_index);
            int _rightPos = p_index + p_middleLength;
            p_right = p_source.Substring(_rightPos, p_source.Length - _rightPos);
        }

        // Evaluate a logic expression using condition Value1 == Value2
        public static bool EvaluateExpression(string p_left, RelationalOperator p_operator, string p_right)
        {
            // Comparison is numeric when both sides parse as float under float.TryParse's
            // current-culture rules, and case-insensitive text otherwise. For example "10" and
            // "010" are Equal as numbers, and "Yes" and "yes" are Equal as text.
            switch (p_operator)
            {
                case RelationalOperator.Different:
                    // Exactly one empty side makes the values different without any parsing. Two
                    // empty sides fall through to the text test and compare equal.
                    if (string.IsNullOrEmpty(p_left) == true && string.IsNullOrEmpty(p_right) == false) return true;
                    if (string.IsNullOrEmpty(p_left) == false && string.IsNullOrEmpty(p_right) == true) return true;
                    float _leftNumD, _rightNumD;
                    if (float.TryParse(p_left, out _leftNumD) == false ||
                        float.TryParse(p_right, out _rightNumD) == false)
                        return (!string.Equals(p_left, p_right, StringComparison.OrdinalIgnoreCase));
                    else
                        return (_leftNumD != _rightNumD);

                case RelationalOperator.Equal:
                    // Null and empty count as the same value here, so null = "" is true even
                    // though string.Equals alone would give false.
                    if (string.IsNullOrEmpty(p_left) == true && string.IsNullOrEmpty(p_right) == true) return true;
                    float _leftNum, _rightNum;
                    if (float.TryParse(p_left, out _leftNum) == false ||
                        float.TryParse(p_right, out _rightNum) == false)
                        return (string.Equals(p_left, p_right, StringComparison.OrdinalIgnoreCase));
                    else
                        return (_leftNum == _rightNum);

                // The ordered operators need both sides numeric. A non-numeric side makes the
                // result false rather than comparing text.
                case RelationalOperator.Greater:
                    float _leftNumG, _rightNumG;
                    return (float.TryParse(p_left, out _leftNumG) && float.TryParse(p_right, out _rightNumG)
                        && _leftNumG > _rightNumG);

                case RelationalOperator.Greaterequal:
                    float _leftNumGE, _rightNumGE;
                    return (float.TryParse(p_left, out _leftNumGE) && float.TryParse(p_right, out _rightNumGE)
                        && _leftNumGE >= _rightNumGE);

                case RelationalOperator.Less:
                    float _leftNumL, _rightNumL;
                    return (float.TryParse(p_left, out _leftNumL) && float.TryParse(p_right, out _rightNumL)
                        && _leftNumL < _rightNumL);

                case RelationalOperator.Lessequal:
                    float _leftNumLE, _rightNumLE;
                    return (float.TryParse(p_left, out _leftNumLE) && float.TryParse(p_right, out _rightNumLE)
                        && _leftNumLE <= _rightNumLE);

                // Substring tests ignore case. ")" means the left contains the right, and "("
                // means the left is contained in the right.
                case RelationalOperator.Contains:
                    return p_left.Contains(p_right, StringComparison.OrdinalIgnoreCase);

                case RelationalOperator.IsContainedIn:
                    return p_right.Contains(p_left, StringComparison.OrdinalIgnoreCase);

                // These two variants have no token in relationOp, so they are reached only when a
                // caller passes the enum directly. Unlike Equal and Different, they skip the
                // empty-string checks.
                case RelationalOperator.EqualLowercase:
                    float _leftNumEL, _rightNumEL;
                    if (float.TryParse(p_left, out _leftNumEL) == false ||
                        float.TryParse(p_right, out _rightNumEL) == false)
                        return (string.Equals(p_left, p_right, StringComparison.OrdinalIgnoreCase));
                    else
                        return (_leftNumEL == _rightNumEL);

                case RelationalOperator.DifferentLowercase:
                    float _leftNumDL, _rightNumDL;
                    if (float.TryParse(p_left, out _leftNumDL) == false ||
                        float.TryParse(p_right, out _rightNumDL) == false)
                        return (!string.Equals(p_left, p_right, StringComparison.OrdinalIgnoreCase));
                    else
                        return (_leftNumDL != _rightNumDL);

                default:
                    return false;
            }
        }

        public static List<string> Split(string p_stringSequence, bool p_escape=false)
        {
            // With escaping, each "&&" becomes ";" before splitting, so "1&&2;3" gives ["1", "2",
            // "3"]. A null input gives null, while an empty string gives a one-element list
            // holding "".
            if (p_escape) p_stringSequence = EscapeStringSequence(p_stringSequence, @"&&");

            if (p_stringSequence == null)
                return null;
            else
                return new List<string>(p_stringSequence.Split(stringSequenceSeparator.ToCharArray()));

        }

        /// <summary>
        /// Regex replacement of the given pattern with ";". Null passes through as null.
        /// </summary>
        public static string EscapeStringSequence(string p_string, string p_escapeChars)
        {
            if (p_string != null)
                return System.Text.RegularExpressions.Regex.Replace(p_string, p_escapeChars, ";", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            else
                return null;
        }

        /// <summary>
        /// Inverse of escaping with "&amp;&amp;": each ";" becomes "&amp;&amp;", so "a;b" gives
        /// "a&amp;&amp;b". Split with escaping restores the ";" before splitting.
        /// </summary>
        public static string EncodeDoubleAmpersand(string p_string)
        {
            if (p_string != null)
                return System.Text.RegularExpressions.Regex.Replace(p_string,  ";", @"&&", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            else
                return null;
        }

        /// <summary>
        /// Inverse of Split without escaping: ["a", "b"] gives "a;b".
        /// </summary>
        public static string GetStringSequence(List<string> p_list)
        {
            return string.Join(stringSequenceSeparator, p_list.ToArray());            
        }

        public static Dictionary<string, int> GetStringDictionary(List<string> p_list)
        {
            // Maps each string to its index in the list, with keys compared ignoring case.
            Dictionary<string, int> _stringDic = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < p_list.Count; i++)
            {
                // A duplicate key makes Add throw. The catch logs it and the first index is kept,
                // so ["Name", "name", "Age"] gives Name→0 and Age→2.
                try { _stringDic.Add(p_list[i], i); }
                catch { VOApplication.DebugMessage("\nGetFieldDictionary: Probably you are duplicating keys (" + p_list[i] +")"); }
            }

            return _stringDic;
        }

        public static Vector4 StringToVector4(string p_sequence)
        {
            Vector4 vector4 = Vector4.zero;

            // Components may be separated by ";" or by "&&".
            List<string> _sequence = Split(p_sequence, true);

            // Fewer than four parts leave the zero vector. More than four are ignored, so the
            // count checks on each component below always pass.
            if (_sequence.Count < 4)
                VOApplication.DebugMessage("Parameter should have 4 elements (" + p_sequence + ")");
            else
            {
                try
                {
                    // float.Parse uses the current culture, unlike ToSingle. If one part fails,
                    // the components parsed before it keep their values: "1;2;x;4" returns (1, 2,
                    // 0, 0).
                    vector4.x = (_sequence.Count > 0) ? float.Parse(_sequence[0]) : 0;
                    vector4.y = (_sequence.Count > 1) ? float.Parse(_sequence[1]) : 0;
                    vector4.z = (_sequence.Count > 2) ? float.Parse(_sequence[2]) : 0;
                    vector4.w = (_sequence.Count > 3) ? float.Parse(_sequence[3]) : 0;
                }
                catch
                {
                    VOApplication.DebugMessage("Parameters should be numeric (" + p_sequence + ")");
                }
            }
            return vector4;
        }
        // Receives a string sequence (x, y, z) and return a Vector3 in the output parameter
        public static bool StringToVector3(string p_sequence, out Vector3 p_vector)
        {
            // p_vector is zero on every false return, since it is replaced only at the end.
            p_vector = Vector3.zero;

            if (string.IsNullOrEmpty(p_sequence))
                return false;

            Vector3 vector= Vector3.zero;

            List<string> _sequence = Split(p_sequence, true);

            // Three or more parts fill x, y and z from the first three. A single value is copied
            // to all axes, so "2" gives (2, 2, 2). Exactly two parts return false.
            if (_sequence.Count >= 3)
            {
                try
                {
                    // ToSingle turns commas into dots first, so "1,5;2;3" parses x as 1.5 when
                    // VOApplication.Culture uses a dot decimal separator.
                    vector.x = (_sequence.Count > 0) ? DataUtilities.ToSingle(_sequence[0]) : 0;
                    vector.y = (_sequence.Count > 1) ? DataUtilities.ToSingle(_sequence[1]) : 0;
                    vector.z = (_sequence.Count > 2) ? DataUtilities.ToSingle(_sequence[2]) : 0;
                }
                catch {
                    VOApplication.DebugMessage("Parameters should be numeric (" + p_sequence + ")");
                    return false;
                }
            }
            else if (_sequence.Count == 1)
            { 
                try {
                    vector.x = DataUtilities.ToSingle(_sequence[0]);
                    vector.y = DataUtilities.ToSingle(_sequence[0]);
                    vector.z = DataUtilities.ToSingle(_sequence[0]);
                }
                catch {
                    VOApplication.DebugMessage("Parameters should be numeric (" + p_sequence + ")");
                    return false;
                }
            }
            else
                return false;

            p_vector = vector;
            return true;
        }

        // Receives a string sequence (x, y, z, w) and return a Quaternion in the output parameter
        public static bool StringToQuaternion(string p_sequence, out Quaternion p_quaternion)
        {
            p_quaternion = Quaternion.identity;

            if (string.IsNullOrEmpty(p_sequence))
                return false;

            List<string> _sequence = Split(p_sequence, true);

            // Components are read in x, y, z, w order and stored as given, without normalizing.
            // Fewer than four parts leave identity and return false, and extra parts are ignored.
            if (_sequence.Count >= 4)
            {
                try {
                    p_quaternion = new Quaternion(ToSingle(_sequence[0]), ToSingle(_sequence[1]),
                                 ToSingle(_sequence[2]), ToSingle(_sequence[3]));
                }
                catch {
                    VOApplication.DebugMessage("Parameters should be numeric (" + p_sequence + ")");
                    return false;
                }
            }

            return _sequence.Count >= 4;
        }

        // Uses Culture info (needed to view Exported Html - Web Builds)
        public static float ToSingle(string p_value)
        {
            // Commas are rewritten as dots, then the text is parsed with VOApplication.Culture.
            // Bad text throws, which the vector parsers catch.
            p_value = p_value.Replace(",", ".");
            return Convert.ToSingle(p_value, VOApplication.Culture);
        }

        public static bool ToSingle(string p_value, out float p_float)
        {
            // Non-throwing variant. NumberStyles.Float allows a sign, a decimal point, an exponent
            // and surrounding spaces, but no thousands separators.
            p_value = p_value.Replace(",", ".");
            if (float.TryParse(p_value, System.Globalization.NumberStyles.Float, VOApplication.Culture, out p_float))
                return true;
            else return false;
        }

        /// <summary>
        /// Extension method on string. Only the first two parts are used.
        /// </summary>
        public static bool StringToVector2(this string p_sequence, out Vector2 p_vector2)
        {
            p_vector2 = Vector2.zero;

            if (string.IsNullOrEmpty(p_sequence))
                return false;

            List<string> _sequence = Split(p_sequence, true);

            if (_sequence.Count < 2)
            {
                VOApplication.DebugMessage("Parameter should have 2 elements (" + p_sequence + ")");
                return false;
            }
            else
            {

                try
                {
                    p_vector2.x = (_sequence.Count > 0) ? ToSingle(_sequence[0]) : 0;
                    p_vector2.y = (_sequence.Count > 1) ? ToSingle(_sequence[1]) : 0;
                }
                catch {
                    VOApplication.DebugMessage("Parameters should be numeric (" + p_sequence + ")");
                    return false;
                }
            }
            return true;
        }

        public static bool StringToColor(string p_sequence, out Color p_color)
        {
            List<string> _sequence = Split(p_sequence, true);
            // Exactly four parts are read as red, green and blue on a 0–255 scale, each divided by
            // 255, with alpha already 0–1. So "255;128;0;1" gives about (1, 0.502, 0, 1). A
            // numeric failure in this form returns false without trying the HTML form, and any
            // other part count falls through to it.
            if (_sequence != null && _sequence.Count == 4)
            { 
                try {
                    // float.Parse here uses the current culture, without ToSingle's comma
                    // handling.
                    p_color.r = float.Parse(_sequence[0]) / 255f;
                    p_color.g= float.Parse(_sequence[1]) / 255f;
                    p_color.b = float.Parse(_sequence[2]) / 255f;
                    p_color.a = float.Parse(_sequence[3]);
                    return true;
                }
                catch {
                    VOApplication.DebugMessage("INVALID: Parameters should be numeric (" + p_sequence + ")");
                    p_color = Color.magenta;
                    return false;
                }
            }

            // Accepts strings such as "#FF8000" or a colour name like "red". Anything unparsed
            // becomes magenta and returns false.
            if (ColorUtility.TryParseHtmlString(p_sequence, out p_color))
            {
                return true;
            }

            p_color = Color.magenta;
            return false;
        }

        // Returns true if a Parameter names as "parm" has the format "{..}", i.e, a Dynamic Global Tag
        public static bool HasTag(string p_parameter)
        {
            // Only checks that both braces occur somewhere, not their order or pairing. Null and
            // empty return false.
            return (!string.IsNullOrEmpty(p_parameter) &&
                p_parameter.Contains("{") &&
                p_parameter.Contains("}"));
        }

        // Remove White Spaces \ / and return carry to text page
        public static string ProcessString(string p_parameter)
        {
            if (p_parameter == null)
                return null;

            // Collapses " / " to "/", then turns the two characters backslash and n into a real
            // newline before filtering.
            p_parameter = p_parameter.Replace(" / ", "/");
            p_parameter = p_parameter.Replace("\\n", "\n");

            // Removes control, format, combining-mark and line/paragraph-separator characters.
            // "\n" is subtracted from the class, so the newlines made above survive, while tabs
            // and carriage returns are removed. Trim then also strips leading and trailing
            // whitespace, newlines included.
            return System.Text.RegularExpressions.Regex.Replace(p_parameter, @"[\p{Cc}\p{Cf}\p{Mn}\p{Me}\p{Zl}\p{Zp}-[\n]]", "").Trim();
            
        }
       
        public static string GetElementInSequence(string p_sequence, string p_position)
        {
            // Positions are zero-based: ("a;b;c", "1") gives "b". A non-numeric or out-of-range
            // position gives null.
            List<string> _sequence = Split(p_sequence, true);
            int _pos;

            if (int.TryParse(p_position, out _pos))
            {
                if ((_pos) >= 0 && (_pos < _sequence.Count)) return _sequence[_pos];
            }
            return null;
        }

        public static bool SetElementInSequence(ref string p_sequence, int p_position, string p_value)
        {
            // The rebuilt string always uses ";", so escaped "&&" separators are normalized:
            // ("a&&b;c", 2, "x") gives "a;b;x". An out-of-range position leaves p_sequence
            // unchanged.
            List<string> _sequence = Split(p_sequence, true);

            if ((_sequence.Count > 0) && ((p_position >=0) && (p_position < _sequence.Count)))
            {
                _sequence[p_position] = p_value;
                var _sb = new StringBuilder(_sequence[0]);
                // Append(char[]) adds the separator's characters.
                for (int i=1; i< _sequence.Count; i++) _sb.Append(stringSequenceSeparator.ToCharArray()).Append(_sequence[i]);
                p_sequence = _sb.ToString();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Parses the text, then defers to the list overload. On a parse failure p_indexInt is 0,
        /// as TryParse sets it, and false is returned.
        /// </summary>
        public static bool ValidateIndex<T>(List<T> p_list, string p_indexStr, out int p_indexInt, bool p_debug = false)
        {
                if (Int32.TryParse(p_indexStr, out p_indexInt) == true)
                    return ValidateIndex<T>(p_list, p_indexInt, p_debug);
                else
                {
                    if (p_debug == true) VOApplication.DebugMessage("Index (" + p_indexStr + ") is not a number.");
                    return false;
                }
            
        }

        /// <summary>
        /// Valid means 0 &lt;= index &lt; Count, so an empty list rejects every index.
        /// </summary>
        public static bool ValidateIndex<T>(this List<T> p_list, int p_index, bool p_debug = false)
        {
            if (p_list.Count > 0 && p_index >= 0 && p_index < p_list.Count)
                return true;
            else
            {
                if (p_debug == true) VOApplication.DebugMessage("WARNING: Index (" + p_index.ToString() +
                           ") is not valid, list has (" + p_list.Count.ToString() + ") elements.");
                return false;
            }
        }

        // Overloaded method. Same utility, but verify is there is a max number of elements (used in SendMessage to Multiple ActionObjects)
        public static bool ValidateIndex(string p_stringIndex, int p_total, out int p_intIndex, bool p_debug = false)
        {
            // Checks against a caller-supplied total instead of a list. p_intIndex stays -1 unless
            // the index is valid.
            p_intIndex = -1;
            int _index;
            if (Int32.TryParse(p_stringIndex, out _index) == true && _index >= 0 && _index < p_total)
            {
                p_intIndex = _index;
                return true;
            }
            else
            {
                if (p_debug == true) VOApplication.DebugMessage("WARNING: Index (" + p_stringIndex + ") is not valid. List has (" + p_total.ToString() + ") elements");
                return false;
            }
        }

        // p_parm should be of same type of p_action, excep for case where Action <= string
        public static T ConvertParameter<T, U>(U p_parm, bool p_debug = false)
        {
               // Branch order matters. A Transform argument is converted before any check on T;
               // then ObjectState, string and IActionServer targets are handled, and everything
               // else goes through Convert.ChangeType. Any exception in a branch is caught and
               // default(T) returned, so ConvertParameter<int, string>("42") gives 42 but "abc"
               // gives 0.
               try
               {
                if (p_parm is Transform)
                {
                    return (T)Convert.ChangeType(p_parm, typeof(T));
                    
                } 
                else if (typeof(T) == typeof(ObjectState))
                    {
                    // Enum names match ignoring case.
                    return (T)Enum.Parse(typeof(ObjectState), p_parm.ToString(), true);                    
                }
                else if (typeof(T) == typeof(string))
                    {
                        // Any source becomes its ToString text.
                        return (T)Convert.ChangeType(p_parm.ToString(), typeof(T));
                    }
                    else if (typeof(U) == typeof(UnityEngine.Object) && typeof(T) == typeof(IActionServer))
                    {
                        // "as" yields null when the object does not implement IActionServer, so
                        // the result is null instead of an exception.
                        return (T)(p_parm as IActionServer);
                    }
                    else if (p_parm is IActionServer)
                  {
                        return (T)(p_parm as IActionServer);
                    }
                else
                    {
                        // Needs a source that is IConvertible or already of type T. Otherwise the
                        // cast exception lands in the catch.
                        return (T)Convert.ChangeType(p_parm, typeof(T));
                    }
               }
               catch
               {
                 if (p_debug)
                    VOApplication.DebugMessage("Parameter (" + p_parm + ") of type (" + typeof(U) + ") cannot be converted to (" + typeof(T) + "). Returning (" + default(T) + ")");
                 return default;
                }
        }

        public static bool EnumParameter<T>(this string p_parm, out T p_enum)
        {
            try
            {
                // Matching ignores case, and Enum.Parse also accepts numeric text such as "1" as
                // the underlying value. Failures always log, with no debug switch, and give
                // default(T).
                p_enum = (T)System.Enum.Parse(typeof (T), p_parm, true);
                return true;
            }
            catch
            {
                VOApplication.DebugMessage("Parameter (" + p_parm + ") cannot be enumerated to (" + typeof(T) + ")");
                p_enum = default(T);
                return false;
            }
        }

        // returns the index list<ActionObject> p_list according to the string name of an Object
        // both the exact match of ActionServer.BaseName and the partial match are allowed (p_contain)
        // If BaseName identifier is ambiguous, returns the lowest index matching p_list. This method can fit for most ActionObjects, jet...
        public static bool GetTableIndex<T>(this List<T> p_list, string p_search, bool p_contain, out int p_index, bool p_debug = false)
        {
            // Returns the first match in list order. With BaseNames ["PanelMain", "Panel"], a
            // search for "Panel" gives 0 when p_contain is true and 1 when it is false. Both modes
            // ignore case, and p_index stays -1 when nothing matches or the list is null.
            p_index = -1;

            if (p_list == null)
                return false;

            for (int i = 0; i < p_list.Count; i++)
            {
                // Elements that are not IActionServer are skipped, and the search continues.
                if (p_list[i] is IActionServer)
                {
                    bool _isEqual;
                    if (p_contain == true)
                    {
                        _isEqual = (p_list[i] as IActionServer).BaseName.Contains(p_search, StringComparison.OrdinalIgnoreCase);
                        if (p_debug == true) VOApplication.DebugMessage ("Check BaseName of Table[" + i.ToString() + "]:\n" + (p_list[i] as IActionServer).BaseName + " contains "+ p_search + "? " + _isEqual.ToString()); 
                    }
                    else
                    {
                        _isEqual = (string.Equals((p_list[i] as IActionServer).BaseName, p_search, StringComparison.OrdinalIgnoreCase));
                        if (p_debug == true) VOApplication.DebugMessage("Check BaseName of Table[" + i.ToString() + "]:\n" + (p_list[i] as IActionServer).BaseName + " = " + p_search + " ? " + _isEqual.ToString());
                    }

                    if (_isEqual == true)
                    {
                        p_index = i;
                        if (p_debug == true) VOApplication.DebugMessage("Index of Base Name (" + p_search + ") = " + p_index.ToString());
                        return true;
                    }
                    
                }
                else {
                    if (p_debug == true) VOApplication.DebugMessage("Candidate list (" + p_list + ") is not IActionServer");
                }
            }
            if (p_debug == true) VOApplication.DebugMessage("Index of Base Name (" + p_search + ") not found");
            return false;
        }

       // Append a p_source string by inserting a suffix and a prefix (to result of process if a single ActionObject)
        // {"appendString", "Test/ScrollView/Viewport/Content/Text", "Prefix = ' ', Sufix = ' '"}   
        public static string AppendString(string p_source, ParameterProfile p_profile)
        {
            string _idx;

            // Only text-typed indexes count, so "prefix[1]" parses as a number index and is
            // ignored. "{userid}" in any case is replaced by VOApplication.appUserID.
            if (p_profile.CheckParameter("prefix", IndexType.text, out _idx))
            {
                // Contextual prefix;
                if (string.Equals(_idx, @"{userid}", StringComparison.OrdinalIgnoreCase))
                    p_source = VOApplication.appUserID + p_source;
                else p_source = _idx + p_source;
            }

            // The suffix field must be spelled "sufix". The profile "prefix[Hi ],sufix[!]" turns
            // "Bob" into "Hi Bob!".
            if (p_profile.CheckParameter("sufix", IndexType.text, out _idx))
            {
                if (string.Equals(_idx, @"{userid}", StringComparison.OrdinalIgnoreCase))
                    p_source = p_source + VOApplication.appUserID;
                else p_source = p_source + _idx;
            }

            return p_source;
        }

        public static string LeftChars (string p_source, string p_numChars)
        {
            int _charCount;
            // A count that is not a number, or that exceeds the string length, gives null.
            // ("Hello", "2") gives "He".
            if (int.TryParse(p_numChars, out _charCount) && p_source.Length >= _charCount)
                return p_source.Substring(0, _charCount);
            else return null;
         }

        // Returns the n rightmost characters of a string
        public static string RightChars(string p_source, string p_numChars)
        {
            int _charCount;
            // Same rules as LeftChars, counting from the end: ("Hello", "2") gives "lo".
            if (int.TryParse(p_numChars, out _charCount) && p_source.Length >= _charCount)
                return p_source.Substring(p_source.Length - _charCount, _charCount);
            else return null;
        }

        // Encodes a string in hexadecimal format to a Hash128format
        public static string StringToHash128(string p_value)
        {
            // Unity's Hash128 of the string, as hexadecimal text. Equal inputs always give equal
            // text.
            return Hash128.Compute(p_value).ToString();
        }

        // Returns a 5 digits (10000-99999) random number (useful for session token)
        public static string SessionToken()
        {
            // Draws from a cryptographic random generator rather than UnityEngine.Random.
            using (var _rng = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                byte[] _bytes = new byte[4];
                _rng.GetBytes(_bytes);
                // Four random bytes form an unsigned 32-bit value. Modulo 89999 gives 0–89998, so
                // the token runs from 10000 to 99998; for example 100000 % 89999 = 10001 gives
                // "20001".
                uint _value = BitConverter.ToUInt32(_bytes, 0);
                return (10000 + (int)(_value % 89999)).ToString();
            }
        }
       

        // Saves a pure text txt file on persistentDataPath
        public static bool SaveTextFile(string p_fileName, string p_data)
        {
            // The path is persistentDataPath plus "/" plus the name. An existing file is
            // overwritten, WriteLine adds a trailing newline, and any I/O exception returns false.
            string filePath = Application.persistentDataPath + "/" + p_fileName;
            try
            {
                var sr = new System.IO.StreamWriter(filePath);
                sr.WriteLine(p_data);
                sr.Close();
                return true;
            }
            catch { return false;  }

        }

        // Transform a List of Strings in a concatenated sequence
        public static string ListToString (List<string> p_list)
        {
            // Same output as GetStringSequence, except that null or empty input gives an empty
            // string.
            if (p_list == null || p_list.Count == 0)
                return string.Empty;

            var _sb = new StringBuilder(p_list[0]);
            for (int i = 1; i < p_list.Count; i++) _sb.Append(";").Append(p_list[i]);
            return _sb.ToString();
        }

        public static string DateTime()
        { 
            // Local time as day_month_year_hour:minute:second on a 24-hour clock, with two-digit
            // fields except the four-digit year.
            return System.DateTime.Now.ToString("dd_MM_yyyy_HH:mm:ss").ToString();
        }
    } 
}
