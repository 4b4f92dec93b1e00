/*
 * Maps resource GUIDs and legacy IDs to asset paths, and paths back to GUIDs, using a list of
 * records serialized in an asset loaded through Resources. While playing, the first access to
 * Instance fills two dictionaries from the list so that GUID and path lookups are direct; outside
 * play mode every lookup scans the list. Legacy IDs are always resolved by scanning the list.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// A record of resource GUIDs, legacy IDs and paths, serialized as an asset and
/// loaded through Resources; lookups are cached in dictionaries while playing.
/// </summary>
public class ResourceRecords : ScriptableObject
{
    private const string ASSET_FILE_NAME = "ResourceRecords";

    /// <summary>
    /// Loads on first access; if the asset is missing, the instance stays null and the load is
    /// tried again on the next access.
    /// </summary>
    public static ResourceRecords Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = Resources.Load(ASSET_FILE_NAME) as ResourceRecords;

                if (s_instance != null && Application.isPlaying)
                {
                    s_instance.init();
                }
            }

            return s_instance;
        }
    }

    [System.Serializable]
    private class ResourceMetaData
    {
        public ResourceMetaData(string guid, string path, string file_extension)
        {
            GUID = guid;
            Path = path;
            FileExtension = file_extension;
        }

        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        public string FileExtension
        {
            get { return m_file_extension; }
            set { m_file_extension = value; }
        }

        public string GUID
        {
            get { return m_guid; }
            private set { m_guid = value; }
        }

        public int LegacyID
        {
            get { return m_id; }
            private set { m_id = value; }
        }

        /// <summary>
        /// Calls to this method compile away outside the editor. Setting LegacyID to 0 takes the
        /// entry out of legacy lookups, which only search for IDs above zero.
        /// </summary>
        [Conditional("UNITY_EDITOR")]
        public void patch(string guid, string path, string file_extension)
        {
            GUID = guid;
            LegacyID = 0;
            Path = path;
            FileExtension = file_extension;
        }

        [SerializeField]
        private string m_path;

        [SerializeField]
        private string m_guid;

        [SerializeField]
        private int m_id;

        [SerializeField]
        private string m_file_extension;
    }

    /// <summary>
    /// A null or invalid ID gives null without any lookup.
    /// </summary>
    public string get_path(ResourceID resource_id)
    {
        if (resource_id == null || !resource_id.IsValid)
        {
            return null;
        }

        return get_path(resource_id.GUID, resource_id.LegacyID);
    }

    /// <summary>
    /// While playing, the GUID dictionary is tried first and the legacy scan runs only on a miss.
    /// In edit mode a non-empty GUID is matched alone, and the legacy ID is used only when the GUID
    /// is null or empty. Returns null when nothing matches or when legacy_id is zero or less.
    /// </summary>
    public string get_path(string guid, int legacy_id = 0)
    {
        if (Application.isPlaying)
        {
            string path = null;

            if (guid != null && m_guid_dictionary.TryGetValue(guid, out path))
            {
                return path;
            }
            else if (legacy_id > 0)
            {
                ResourceMetaData meta_data = m_resources.FirstOrDefault(x => x.LegacyID == legacy_id);

                if (meta_data != null)
                {
                    return meta_data.Path;
                }
            }
        }
        else
        {
            ResourceMetaData meta_data = null;

            if (string.IsNullOrEmpty(guid))
            {
                if (legacy_id > 0)
                {
                    meta_data = m_resources.FirstOrDefault(x => x.LegacyID == legacy_id);
                }
            }
            else
            {
                meta_data = m_resources.FirstOrDefault(x => x.GUID == guid);
            }

            if (meta_data != null)
            {
                return meta_data.Path;
            }
        }

        return null;
    }

    /// <summary>
    /// While playing, path must not be null, because a Dictionary lookup with a null key throws;
    /// the result is a new ResourceID, or null when the path is not found.
    /// </summary>
    public ResourceID get_resource_id(string path)
    {
        if (Application.isPlaying)
        {
            string guid = null;

            if (m_path_dictionary.TryGetValue(path, out guid))
            {
                return new ResourceID(guid);
            }
        }
        else
        {
            ResourceMetaData meta_data = m_resources.FirstOrDefault(x => x.Path == path);

            if (meta_data != null)
            {
                return new ResourceID(meta_data.GUID);
            }
        }

        return null;
    }

    /// <summary>
    /// Entries without a GUID are skipped, and a repeated GUID or path keeps the last entry in list
    /// order.
    /// </summary>
    private void init()
    {
        for (int i = 0, length = m_resources.Count; i < length; i++)
        {
            ResourceMetaData item = m_resources[i];

			if (string.IsNullOrEmpty(item.GUID))
			{
				continue;
			}

            m_guid_dictionary[item.GUID] = item.Path;
            m_path_dictionary[item.Path] = item.GUID;
        }
    }

    [SerializeField]
    private List<ResourceMetaData> m_resources;

    private Dictionary<string, string> m_guid_dictionary = new Dictionary<string, string>();
    private Dictionary<string, string> m_path_dictionary = new Dictionary<string, string>();

    private static ResourceRecords s_instance = null;
}
