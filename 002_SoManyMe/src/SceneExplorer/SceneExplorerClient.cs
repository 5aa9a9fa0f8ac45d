using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using SceneExplorer;

/// <summary>
/// Developer link to a remote scene explorer (the terminal's /explorer). Connect opens a TCP
/// connection to Host:Port and sends the whole scene hierarchy; afterwards the scene is compared
/// once a second (real time): a changed object is sent as a scene change, and a new or
/// removed object sends the whole hierarchy again. Every message is one command's ConvertToJSON()
/// ended by "\n"; the JSON carries the command's COMMAND_NAME, which tells the two commands apart.
/// </summary>
public class SceneExplorerClient : MonoBehaviour
{
    public string Host = "127.0.0.1";
    public int Port = 8080;

    /// <summary>
    /// Connect waits this long for the server, so a wrong host cannot hold the game for the
    /// system's whole connect timeout.
    /// </summary>
    const int CONNECT_TIMEOUT_MS = 2000;
    const int SEND_TIMEOUT_MS = 2000;
    const float SCAN_INTERVAL = 1f;

    private TcpClient mClient;
    private NetworkStream mStream;
    private Dictionary<int, CommandSendSceneHierarchy.GameObjectItem> mSent;
    private float mNextScanTime;

    public void Connect()
    {
        if (mClient != null)
        {
            return;
        }
        try
        {
            mClient = new TcpClient();
            mClient.SendTimeout = SEND_TIMEOUT_MS;
            IAsyncResult connecting = mClient.BeginConnect(Host, Port, null, null);
            if (!connecting.AsyncWaitHandle.WaitOne(CONNECT_TIMEOUT_MS))
            {
                throw new TimeoutException("no answer");
            }
            mClient.EndConnect(connecting);
            mStream = mClient.GetStream();
        }
        catch (Exception e)
        {
            Debug.LogWarning(string.Format("explorer: cannot connect to {0}:{1} ({2})", Host, Port, e.Message));
            Disconnect();
            return;
        }

        SendSceneHierarchy(TakeSnapshot());
        mNextScanTime = Time.realtimeSinceStartup + SCAN_INTERVAL;
    }

    public void Disconnect()
    {
        if (mStream != null)
        {
            mStream.Close();
            mStream = null;
        }
        if (mClient != null)
        {
            mClient.Close();
            mClient = null;
        }
        mSent = null;
    }

    void Update()
    {
        if (mStream == null)
        {
            return;
        }
        if (Time.realtimeSinceStartup < mNextScanTime)
        {
            return;
        }
        mNextScanTime = Time.realtimeSinceStartup + SCAN_INTERVAL;
        SendSceneChanges(TakeSnapshot());
    }

    void OnDestroy()
    {
        Disconnect();
    }

    /// <summary>
    /// Every object under the roots of the active objects, inactive children included, each
    /// parent before its children. An inactive root object cannot be found and is left out.
    /// </summary>
    private List<CommandSendSceneHierarchy.GameObjectItem> TakeSnapshot()
    {
        List<CommandSendSceneHierarchy.GameObjectItem> items = new List<CommandSendSceneHierarchy.GameObjectItem>();
        HashSet<Transform> roots = new HashSet<Transform>();
        UnityEngine.Object[] transforms = FindObjectsOfType(typeof(Transform));
        for (int i = 0; i < transforms.Length; ++i)
        {
            Transform root = ((Transform)transforms[i]).root;
            if (roots.Add(root))
            {
                AddItems(root, items);
            }
        }
        return items;
    }

    private void AddItems(Transform t, List<CommandSendSceneHierarchy.GameObjectItem> items)
    {
        CommandSendSceneHierarchy.GameObjectItem item = new CommandSendSceneHierarchy.GameObjectItem();
        item.InstanceId = t.gameObject.GetInstanceID();
        item.ParentInstanceId = t.parent != null ? t.parent.gameObject.GetInstanceID() : 0;
        item.Active = t.gameObject.activeSelf;
        item.Name = t.gameObject.name;
        items.Add(item);
        for (int i = 0; i < t.childCount; ++i)
        {
            AddItems(t.GetChild(i), items);
        }
    }

    private void SendSceneHierarchy(List<CommandSendSceneHierarchy.GameObjectItem> items)
    {
        CommandSendSceneHierarchy command = new CommandSendSceneHierarchy();
        command.GameObjects = items.ToArray();
        if (!Send(command.ConvertToJSON()))
        {
            return;
        }
        mSent = new Dictionary<int, CommandSendSceneHierarchy.GameObjectItem>();
        for (int i = 0; i < items.Count; ++i)
        {
            mSent[items[i].InstanceId] = items[i];
        }
    }

    private void SendSceneChanges(List<CommandSendSceneHierarchy.GameObjectItem> items)
    {
        // A new or a removed object (a level load) changes the tree itself, which a scene change
        // cannot tell, so the whole hierarchy goes again.
        bool sameObjects = mSent != null && mSent.Count == items.Count;
        for (int i = 0; sameObjects && i < items.Count; ++i)
        {
            sameObjects = mSent.ContainsKey(items[i].InstanceId);
        }
        if (!sameObjects)
        {
            SendSceneHierarchy(items);
            return;
        }

        for (int i = 0; i < items.Count; ++i)
        {
            CommandSendSceneHierarchy.GameObjectItem item = items[i];
            CommandSendSceneHierarchy.GameObjectItem sent = mSent[item.InstanceId];
            if (sent.Active == item.Active && sent.Name == item.Name && sent.ParentInstanceId == item.ParentInstanceId)
            {
                continue;
            }
            CommandSendSceneChange command = new CommandSendSceneChange();
            command.InstanceId = item.InstanceId;
            command.ParentInstanceId = item.ParentInstanceId;
            command.Active = item.Active;
            command.Name = item.Name;
            if (!Send(command.ConvertToJSON()))
            {
                return;
            }
            mSent[item.InstanceId] = item;
        }
    }

    /// <summary>
    /// The command's JSON has no line breaks (the writer escapes them inside strings), so one line
    /// holds one message. A failed write closes the connection.
    /// </summary>
    private bool Send(string json)
    {
        if (mStream == null)
        {
            return false;
        }
        byte[] bytes = Encoding.UTF8.GetBytes(json + "\n");
        try
        {
            mStream.Write(bytes, 0, bytes.Length);
            mStream.Flush();
        }
        catch (Exception e)
        {
            Debug.LogWarning(string.Format("explorer: connection to {0}:{1} lost ({2})", Host, Port, e.Message));
            Disconnect();
            return false;
        }
        return true;
    }
}
