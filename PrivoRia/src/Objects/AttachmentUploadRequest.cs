/*
 * Carries the task_ids and upload strings; only members marked DataMember join data-contract
 * serialization.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace PrivoRia.Objects {
    [DataContract]
    internal class AttachmentUploadRequest {
        [DataMember]
        internal string task_ids { get; set; }
        [DataMember]
        internal string upload { get; set; }
    }
}
