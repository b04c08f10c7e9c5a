/*
 * Shapes for reading a paged Hydra JSON media listing with Newtonsoft.Json: the total count plus,
 * for each member, a content URL and an "@id".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class MediaObject
{
    [JsonProperty("contentUrl")]
    public string contentUrl;
    [JsonProperty("@id")]
    public string id;
}

[System.Serializable]
public class MediaResponse
{
    [JsonProperty("hydra:totalItems")]
    public int totalItems;

    [JsonProperty("hydra:member")]
    public List<MediaObject> media;
}
