/*
 * Maps a POST reply: a result string, a list of errors with code and value, and an untyped
 * response payload.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LormeDor.Front.VelvoLia.Models.DTOs.iiko
{
    public class PostResponseResult
    {
        [JsonProperty("result")]
        public String Result { get; set; }

        [JsonProperty("errors")]
        public List<ErrorsList> Errors { get; set; }

        /// <summary>
        /// Typed as object, so the payload has no fixed shape. With Newtonsoft it arrives as a
        /// JToken that the caller must convert.
        /// </summary>
        [JsonProperty("response")]
        public object Response { get; set; }
    }

    public class ErrorsList
    {
        [JsonProperty("value")]
        public String Value { get; set; }

        [JsonProperty("code")]
        public String Code { get; set; }
    }
}
