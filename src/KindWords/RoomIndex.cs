/*
 * Builds a lookup of rooms from every Room prefab under Resources/Rooms, keyed by room id, keeping
 * each prefab and the RoomObject components beneath it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace KindWords
{
    [Serializable]
    public class RoomIndex : ModuleBase
    {
        [Serializable]
        public class RoomMeta
        {
            public string id;
            public Room prefab;
            public Room instance;
            public RoomObject[] roomObjectPrefabs;
            public bool unlocked;
            public bool instantiated;
        }

        public override void Awake()
        {
            Room[] rooms = Resources.LoadAll<Room>("Rooms");
            foreach (Room room in rooms)
            {
                RoomMeta meta = new RoomMeta();
                meta.id = room.id;
                meta.prefab = room;
                meta.roomObjectPrefabs = room.GetComponentsInChildren<RoomObject>();
                // Dictionary.Add throws if two room prefabs share an id.
                this.roomMetas.Add(meta.id, meta);
            }
            base.Awake();
        }

        /// <summary>
        /// instance, unlocked and instantiated keep their default values here.
        /// </summary>
        public Dictionary<string, RoomMeta> roomMetas = new Dictionary<string, RoomMeta>();
    }
}
