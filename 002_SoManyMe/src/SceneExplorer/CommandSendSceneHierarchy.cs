/*
 * Carries a flat list of scene objects as one JSON message through LitJson. Each GameObjectItem
 * records its parent only by ParentInstanceId, so the list holds no nesting. ConvertToJSON
 * serializes the array. CreateFromJSON, also reached through the string constructor, parses text
 * into a separate object via ConvertFromJSON and copies its array into this instance.
 */
using System;
using System.Linq;
using UnityEngine;
using OuyaSDK_LitJson; 
namespace SceneExplorer
{
    public class CommandSendSceneHierarchy
    {
        //CommandSendSceneHierarchy
        public const string COMMAND_NAME = "CommandSendSceneHierarchy";
        
        //To send list of GameObjects into JSON, we must create wrapper
        [Serializable]
        public class GameObjectItem
        {
            public int InstanceId = 0;
            public int ParentInstanceId = 0;
            public bool Active = false;
            public string Name = string.Empty;
        }

        /// <summary>
        /// Stays null on a parameterless instance until it is set or filled by CreateFromJSON.
        /// </summary>
        public GameObjectItem[] GameObjects;


        public CommandSendSceneHierarchy()
        {
        }

        public CommandSendSceneHierarchy(string JSONmsg)
        {
            CreateFromJSON(JSONmsg);
        }

        //command => from JSON
        public CommandSendSceneHierarchy ConvertFromJSON(string jsonData)
        {
            return JsonMapper.ToObject<CommandSendSceneHierarchy>(jsonData);
        }

        //command => to JSON
        public string ConvertToJSON()
        {
            return JsonMapper.ToJson(this);
        }

        //command => fromJSON
        public void CreateFromJSON(string jsonData)
        {
            // On null or empty input, GameObjects keeps its previous value, which is null on a
            // fresh instance.
            if (string.IsNullOrEmpty(jsonData))
            {
                Debug.Log("CommandSendSceneHierarchy: jsonData=(empty)");
                return;
            }

            CommandSendSceneHierarchy data = ConvertFromJSON(jsonData);

            if (data != null)
            {
                // A missing or null array in the JSON becomes an empty array, so GameObjects is
                // non-null after any parse that returns an object.
                if (data.GameObjects == null)
                {
                    GameObjects = new GameObjectItem[0];
                }
                else
                {
                    // Array.Copy is shallow, so the new array shares its GameObjectItem objects
                    // with the parsed result.
                    GameObjects = new GameObjectItem[data.GameObjects.Length];
                    Array.Copy(data.GameObjects, GameObjects, data.GameObjects.Length);
                }
            }
        }
    }
}
