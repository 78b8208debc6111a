using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Autodesk.Revit.RS.Common.ClientServer.DataContract.Model
{
    /// <summary>
    /// A Guid as it travels between client and server.
    /// </summary>
    [DataContract]
    public class GUIDValue
    {
        public GUIDValue(Guid guid)
        {
            GUID = guid;
        }

        [DataMember]
        public Guid GUID { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as GUIDValue;
            return other != null && other.GUID == GUID;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }

        public override string ToString()
        {
            return GUID.ToString();
        }
    }

    /// <summary>
    /// Names one model on the server.
    /// </summary>
    [DataContract]
    public class ModelIdentity
    {
        public ModelIdentity(GUIDValue identityGUID)
        {
            IdentityGUID = identityGUID;
        }

        [DataMember]
        public GUIDValue IdentityGUID { get; private set; }

        public override string ToString()
        {
            return IdentityGUID.ToString();
        }
    }

    [DataContract]
    public class VersionNumber
    {
        public VersionNumber(int version)
        {
            Version = version;
        }

        [DataMember]
        public int Version { get; private set; }

        public override string ToString()
        {
            return Version.ToString();
        }
    }

    /// <summary>
    /// The episode (one saved change set) that produced a version.
    /// </summary>
    [DataContract]
    public class EpisodeGuid
    {
        /// <summary>No episode: stands for "anything", e.g. the open end of a read window.</summary>
        public static readonly EpisodeGuid Invalid = new EpisodeGuid(new GUIDValue(Guid.Empty));

        public EpisodeGuid(GUIDValue guidValue)
        {
            GUIDValue = guidValue;
        }

        [DataMember]
        public GUIDValue GUIDValue { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as EpisodeGuid;
            return other != null && Equals(other.GUIDValue, GUIDValue);
        }

        public override int GetHashCode()
        {
            return GUIDValue == null ? 0 : GUIDValue.GetHashCode();
        }

        public override string ToString()
        {
            return GUIDValue == null ? string.Empty : GUIDValue.ToString();
        }
    }

    /// <summary>
    /// What the client knows of a model's history: the latest episode it holds, checked by the
    /// server against its own history, and the client's model id.
    /// </summary>
    [DataContract]
    public class ModelHistoryCheckInfo
    {
        public ModelHistoryCheckInfo(EpisodeGuid latestEpisodeGuid, GUIDValue clientModelId)
        {
            LatestEpisodeGuid = latestEpisodeGuid;
            ClientModelId = clientModelId;
        }

        [DataMember]
        public EpisodeGuid LatestEpisodeGuid { get; private set; }

        [DataMember]
        public GUIDValue ClientModelId { get; private set; }
    }

    /// <summary>
    /// A version of a model with the episode that made it.
    /// </summary>
    [DataContract]
    public class ModelVersion
    {
        /// <summary>The open upper end of a read window.</summary>
        public static readonly ModelVersion MaxModelVersion = new ModelVersion(new VersionNumber(int.MaxValue), new ModelHistoryCheckInfo(EpisodeGuid.Invalid, new GUIDValue(Guid.Empty)));

        public ModelVersion(VersionNumber version, ModelHistoryCheckInfo historyCheckInfo)
        {
            Version = version;
            HistoryCheckInfo = historyCheckInfo;
        }

        [DataMember]
        public VersionNumber Version { get; private set; }

        [DataMember]
        public ModelHistoryCheckInfo HistoryCheckInfo { get; private set; }

        public override string ToString()
        {
            return "version " + Version + " (episode " + HistoryCheckInfo.LatestEpisodeGuid + ")";
        }
    }

    /// <summary>
    /// One file of a model version.
    /// </summary>
    [DataContract]
    public class ModelDataResourceInfo
    {
        public ModelDataResourceInfo(VersionNumber version, string resourceFileName)
        {
            Version = version;
            ResourceFileName = resourceFileName;
        }

        /// <summary>The version the file belongs to.</summary>
        [DataMember]
        public VersionNumber Version { get; private set; }

        [DataMember]
        public string ResourceFileName { get; private set; }

        public override string ToString()
        {
            return ResourceFileName + " of version " + Version;
        }
    }

    [DataContract]
    public class ModelDataResourceMetadata
    {
    }

    /// <summary>
    /// The versions of a read, in ascending order, each with its files.
    /// </summary>
    [CollectionDataContract(ItemName = "Version", KeyName = "ModelVersion", ValueName = "Resources")]
    public class ModelDataResourceMap : Dictionary<ModelVersion, Dictionary<ModelDataResourceInfo, ModelDataResourceMetadata>>
    {
    }

    [DataContract]
    public enum ReadDataOption
    {
        [EnumMember]
        Read
    }

    /// <summary>
    /// Where the model data lives: the storage provider's name and the attributes its requests
    /// carry as metadata.
    /// </summary>
    [DataContract]
    public class RevitServerStorageConfiguration
    {
        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public Dictionary<string, string> Attributes { get; set; }
    }

    /// <summary>The model is not (or no longer) on the server.</summary>
    [DataContract]
    public class ModelMissingFault
    {
    }

    /// <summary>The latest episode the client holds is no longer in the server's history.</summary>
    [DataContract]
    public class ModelIncompatibleRollbackFault
    {
    }
}
