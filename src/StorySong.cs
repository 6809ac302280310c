    /*
     * Serializable data pairing a story song's title with its website.
     */
    using UnityEngine;
    using System;

    [Serializable]
    public class StorySong{
        public string title;
        public string website;

    }
