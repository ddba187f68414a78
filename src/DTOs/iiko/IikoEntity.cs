/*
 * Describes one entity record as JSON, with id, deleted flag, name, parent, number, main unit and
 * type. Every field is left out of the output when it holds its type's default value.
 */
using System;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.iiko
{
    public class IikoEntity
    {
        /// <summary>
        /// Guid is a non-nullable struct, so the null rule does nothing here. Only the default rule
        /// applies: an unset Guid.Empty is left out, not sent as zeros.
        /// </summary>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid Id { get; set; }

        /// <summary>
        /// Because false is the default, only Deleted = true is ever written. A request cannot send
        /// an explicit false.
        /// </summary>
        [JsonProperty("deleted", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool Deleted { get; set; }

        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public String Name { get; set; }

        /// <summary>
        /// An unset parent (Guid.Empty) is omitted, so the output then has no parent field at all.
        /// </summary>
        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid Parent { get; set; }

        [JsonProperty("num", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public String Num { get; set; }

        [JsonProperty("mainUnit", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public Guid MainUnit { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public String Type { get; set; }
    }
}
