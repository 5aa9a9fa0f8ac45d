/*
 * Carries one scene object's active flag, instance id, parent instance id and name as a message
 * that round-trips through LitJson. ConvertToJSON serializes this instance's public fields. The
 * string constructor and CreateFromJSON parse text into a separate object through ConvertFromJSON,
 * then copy its four fields onto this instance.
 */
using UnityEngine;
using OuyaSDK_LitJson;

namespace SceneExplorer
{
    public class CommandSendSceneChange
    {
        public const string COMMAND_NAME = "CommandSendSceneChange";

        public bool Active = false;
        public int InstanceId = 0;
        public int ParentInstanceId = 0;
        public string Name = string.Empty;

        /// <summary>
        /// The parameterless constructor lets JsonMapper.ToObject create instances while parsing.
        /// </summary>
        public CommandSendSceneChange()
        {
        }

        public CommandSendSceneChange(string JSONmsg)
        {
            CreateFromJSON(JSONmsg);
        }

        //command => from JSON
        public CommandSendSceneChange ConvertFromJSON(string jsonData)
        {
            return JsonMapper.ToObject<CommandSendSceneChange>(jsonData);
        }

        //command => to JSON
        public string ConvertToJSON()
        {
            return JsonMapper.ToJson(this);
        }

        //command => fromJSON
        public void CreateFromJSON(string jsonData)
        {
            // Null or empty input only logs and returns, so the defaults (false, 0, 0, empty name)
            // or earlier values stay in place.
            if (string.IsNullOrEmpty(jsonData))
            {
                Debug.Log("CommandSendSceneChange: jsonData=(empty)");
                return;
            }

            CommandSendSceneChange data = ConvertFromJSON(jsonData);
            // Parsing yields a separate object, so its fields are copied one by one; a null result
            // leaves this instance unchanged.
            if (data != null)
            {
                Active = data.Active;
                Name = data.Name;
                InstanceId = data.InstanceId;
                ParentInstanceId = data.ParentInstanceId;
            }
        }
    }
}
