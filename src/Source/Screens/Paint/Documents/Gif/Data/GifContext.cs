/*
 * Keeps a per-world record of where GIF frame blocks are stored in the game world. It persists
 * that record, along with each GIF's data, as files under a Worlds folder named after UniqueId.
 * New lays out four lists of ticking-area slots, one per facing. AddGif marks a slot busy under a
 * GIF id, and DeleteGif and the busy-slot lookups find and release those slots. Save writes a
 * record through the file service and, for the context itself, respawns a tagged NPC at a fixed
 * storage spot. GetOrCreate loads a world's stored context or builds a fresh one. Slot claims
 * persist only once Save() writes the context.
 */
using Newtonsoft.Json;
using PaintCraft.Resources;
using PaintCraft.Screens.Paint.Documents;
using PaintCraft.Services;
using PaintCraft.StaticExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PaintCraft.Source.Screens.Paint.Documents.Gif.Data
{

    public class GifContext
    {
        /// <summary>
        /// Top Y of every reserved ticking area: slot starts run from 0 to 300 in steps of 20, so
        /// the highest slot reaches 320.
        /// </summary>
        const int LimitY = 320;

        /// <summary>
        /// Slot spacing in New; InitializeTickingArea also uses it for an area's width across the
        /// facing.
        /// </summary>
        const int MaxWidth = 20;

        const int MaxHeight = 20;

        private ICraftService CraftService => ServiceProvider.GetService<ICraftService>();

        /// <summary>
        /// A 15 by 15 block square from X and Z 10000 to 10015. The context NPC spawns at its
        /// centre, (10007, 0, 10007), after 10007.5 is truncated.
        /// </summary>
        private static readonly Rect StorageArea = new Rect(10000, 10000, MaxWidth - 5, MaxHeight - 5);

        private static readonly Position StorageLocation = new Position((int)(StorageArea.X + StorageArea.Width / 2), 0, (int)(StorageArea.Y + StorageArea.Height / 2));

        /// <summary>
        /// Slots per row in New.
        /// </summary>
        const int ChuckSize = 16;

        /// <summary>
        /// Depth of an area along its facing, in blocks, used for the area's far corner.
        /// </summary>
        const int Frames = 64;

        /// <summary>
        /// The short JSON keys are what stored files are read by, so changing a key stops existing
        /// files from loading that property.
        /// </summary>
        [JsonProperty("V")]
        public int Version { get; set; } = 1;

        [JsonProperty("UI")]
        public string UniqueId { get; set; }

        [JsonProperty("N")]
        public List<TickingArea> NorthAreas { get; set; } = new List<TickingArea>();

        [JsonProperty("E")]
        public List<TickingArea> EastAreas { get; set; } = new List<TickingArea>();

        [JsonProperty("W")]
        public List<TickingArea> WestAreas { get; set; } = new List<TickingArea>();

        [JsonProperty("S")]
        public List<TickingArea> SouthAreas { get; set; } = new List<TickingArea>();

        /// <summary>
        /// Each flag records that the matching ticking-area command was already sent for this
        /// world, once the context is saved.
        /// </summary>
        [JsonProperty("IN")]
        public bool IsNorthInitialized { get; set; }

        [JsonProperty("IS")]
        public bool IsSouthInitialized { get; set; }

        [JsonProperty("IE")]
        public bool IsEastInitialized { get; set; }

        [JsonProperty("IW")]
        public bool IsWestInitialized { get; set; }

        [JsonProperty("II")]
        public bool IsStorageInitialized { get; set; }

        public static readonly string Id = "gif.context";

        /// <summary>
        /// Appends _1, _2 and so on until no busy slot holds the name: with cat and cat_1 busy, cat
        /// yields cat_2. Names held only by free slots are ignored.
        /// </summary>
        public string GetUniqueName(string name)
        {
            var busyNames = AllAreas().Where((a) => a.IsBusy).Select((a) => a.GifId);
            int count = 1;
            string newName = name;
            while (busyNames.Any((n) => n == newName))
            {
                newName = $"{name}_{count}";
                count++;
            }
            return newName;
        }

        /// <summary>
        /// Any orientation other than East, West or South reads the north flag.
        /// </summary>
        public bool IsTickingAreaInitialized(PlayerOrientation orientation) => orientation switch
        {
            PlayerOrientation.East => IsEastInitialized,
            PlayerOrientation.West => IsWestInitialized,
            PlayerOrientation.South => IsSouthInitialized,
            _ => IsNorthInitialized,
        };

        /// <summary>
        /// Reserves, once per world, a ticking area for the storage of that direction, so its
        /// frames stay loaded far from the player; the first call also reserves the storage area
        /// where the context NPC stands. A frame lies one block deep along the facing, MaxWidth
        /// blocks across, up to Frames of them, as GifRender stores them. The flags are kept by
        /// the next Save.
        /// </summary>
        public void InitializeTickingArea(PlayerOrientation orientation)
        {
            // The storage area is reserved first, and only once, whatever the orientation.
            if (!IsStorageInitialized)
            {
                CraftService.Execute(new TickingAreaCommand(Id,
                    new Position((int)StorageArea.Left, 0, (int)StorageArea.Top),
                    new Position((int)StorageArea.Right, LimitY, (int)StorageArea.Bottom)));
                IsStorageInitialized = true;
            }

            // A facing that is already initialized sends no further command.
            if (IsTickingAreaInitialized(orientation))
            {
                return;
            }

            // The far corner of an area, from its start, for each facing.
            var (areas, dx, dz) = orientation switch
            {
                PlayerOrientation.East => (EastAreas, -(MaxWidth - 1), Frames - 1),
                PlayerOrientation.West => (WestAreas, MaxWidth - 1, Frames - 1),
                PlayerOrientation.South => (SouthAreas, Frames - 1, -(MaxWidth - 1)),
                _ => (NorthAreas, Frames - 1, MaxWidth - 1),
            };
            // The ticking area spans the corners of every slot. For north slots starting at X
            // 10000 and Z 0 or 20, X runs from 10000 to 10063 and Z from 0 to 39, with Y from 0 to
            // 320.
            var xs = areas.SelectMany((a) => new[] { a.StartPoint.X, a.StartPoint.X + dx }).ToList();
            var zs = areas.SelectMany((a) => new[] { a.StartPoint.Z, a.StartPoint.Z + dz }).ToList();
            // The area is named after the facing, for example gif.context.east for East.
            CraftService.Execute(new TickingAreaCommand($"{Id}.{orientation.ToString().ToLower()}",
                new Position(xs.Min(), 0, zs.Min()),
                new Position(xs.Max(), LimitY, zs.Max())));

            switch (orientation)
            {
                case PlayerOrientation.East:
                    IsEastInitialized = true;
                    break;
                case PlayerOrientation.West:
                    IsWestInitialized = true;
                    break;
                case PlayerOrientation.South:
                    IsSouthInitialized = true;
                    break;
                default:
                    IsNorthInitialized = true;
                    break;
            }
        }

        /// <summary>
        /// First free slot in list order, or null when every slot of that facing is busy.
        /// </summary>
        public TickingArea GetFreeTickingArea(PlayerOrientation orientation) => orientation switch
        {
            PlayerOrientation.East => EastAreas.FirstOrDefault((a) => !a.IsBusy),
            PlayerOrientation.West => WestAreas.FirstOrDefault((a) => !a.IsBusy),
            PlayerOrientation.South => SouthAreas.FirstOrDefault((a) => !a.IsBusy),
            _ => NorthAreas.FirstOrDefault((a) => !a.IsBusy),
        };

        /// <summary>
        /// Blocks on the file read and swallows any failure. feedback is always invoked, with null
        /// when the file is missing or cannot be read or converted.
        /// </summary>
        public void GetGif(string gifId, Action<GifData> feedback)
        {
            GifData gifData = null;
            try
            {
                if (ExistGif(gifId, out string fileName))
                {
                    var taskRead = ServiceProvider.GetService<IFileService>().Read(fileName);
                    taskRead.Wait();
                    gifData = taskRead.Result.ToMinecraf64Object<GifData>();
                    // The path is attached so DeleteGif can remove the file later.
                    gifData.FileName = fileName;
                }
            }
            catch
            {
            }
            finally
            {
                feedback?.Invoke(gifData);
            }
        }

        /// <summary>
        /// The slot holding gifId is released first, even when loading the GIF then fails and the
        /// failure result is passed on.
        /// </summary>
        public void DeleteGif(string gifId, Action<Result> feedback)
        {
            ExecuteGifAction(gifId, (r) =>
            {
                var area = AllAreas().Where((a) => a.IsBusy && a.GifId == gifId).FirstOrDefault();
                if (area != null)
                {
                    area.GifId = null;
                    area.IsBusy = false;
                }
                if (!r.IsSuccess || !(r.ResultObject is GifData data))
                {
                    feedback?.Invoke(r);
                    return;
                }
                // The file is deleted before the world blocks are cleared.
                var clearArea = data.FullArea();
                ServiceProvider.GetService<IFileService>().Delete(data.FileName);
                // Sends a Fill over the corners that FullArea returns for this GIF.
                CraftService.Execute(new Fill(clearArea.StartPoint, clearArea.EndPoint));
                feedback?.Invoke(new Result());
            });
        }

        /// <summary>
        /// Only a GIF held by a busy slot is loaded. Otherwise, or when its file cannot be read,
        /// the action receives a failure Result with the NoExist message; on success ResultObject
        /// is the GifData.
        /// </summary>
        public void ExecuteGifAction(string gifId, Action<Result> action)
        {
            var busyArea = AllAreas().Where((a) => a.IsBusy && a.GifId == gifId).FirstOrDefault();
            if (busyArea == null)
            {
                action?.Invoke(new Result(string.Format(Strings.NoExist, gifId)));
            }
            else
            {
                GetGif(gifId, (gifData) =>
                {
                    if (gifData == null)
                    {
                        action?.Invoke(new Result(string.Format(Strings.NoExist, gifId)));
                    }
                    else
                    {
                        action?.Invoke(new Result() { ResultObject = gifData });
                    }
                });
            }
        }

        /// <summary>
        /// Marks the slot and writes the GIF data under its own id. The context itself is not
        /// written here, so Save() must follow for the claim to persist.
        /// </summary>
        public void AddGif(string gifId, GifData data, TickingArea area, Action feedback)
        {
            area.GifId = gifId;
            area.IsBusy = true;
            Save(gifId, data, feedback);
        }

        public void Save() => Save(Id, this, null);

        /// <summary>
        /// Writes data, converted by ToMinecraft64, to Worlds/&lt;UniqueId&gt;/&lt;key&gt; through
        /// the file service, and waits for the write before calling feedback.
        /// </summary>
        public void Save(string key, object data, Action feedback)
        {
            // When the key is the context id, the NPC at StorageLocation is killed and respawned
            // before the file is written. Once the spawn reports back, the NPC is tagged with
            // UniqueId.
            if (key == Id)
            {
                CraftService.Execute(new KillNpcCommand(key));
                // Gives the kill command 50 ms before the spawn is sent.
                Thread.Sleep(50);
                CraftService.Execute(new AddNpcCommand(key)
                {
                    SpawnPos = StorageLocation
                }, (r) =>
                {
                    OnNpcAdded(key, UniqueId, r, null);
                });
            }
            var fileService = ServiceProvider.GetService<IFileService>();
            var fullName = fileService.GetFullName(Path.Combine("Worlds", UniqueId), key);
            var task = fileService.Save(fullName, data.ToMinecraft64());
            task.Wait();
            feedback?.Invoke();
        }

        /// <summary>
        /// Fixed order north, east, south, west, so lookups return the first match in that order.
        /// </summary>
        public List<TickingArea> AllAreas()
        {
            List<TickingArea> items = new List<TickingArea>();
            items.AddRange(NorthAreas);
            items.AddRange(EastAreas);
            items.AddRange(SouthAreas);
            items.AddRange(WestAreas);
            return items;
        }

        public string AbsoluteFullName(string id) => ServiceProvider.GetService<IFileService>().GetFullName(Path.Combine("Worlds", UniqueId), id);

        public bool ExistGif(string gifId, out string fileName)
        {
            fileName = AbsoluteFullName(gifId);
            return ServiceProvider.GetService<IFileService>().Exist(fileName);
        }

        /// <summary>
        /// Tags the NPCs named key with the data value, which Save passes as UniqueId.
        /// </summary>
        private void OnNpcAdded(string key, object data, string result, Action feedback)
        {
            CraftService.Execute(new AddTag(data)
            {
                Target = "@e[type=npc, name=" + key + "]"
            });
        }

        /// <summary>
        /// A stored context is returned as read. A new one takes id as its UniqueId in place of the
        /// random one from New, so its files land under Worlds/id.
        /// </summary>
        public static async Task<GifContext> GetOrCreate(string id)
        {
            var fileService = ServiceProvider.GetService<IFileService>();
            var fullName = fileService.GetFullName(Path.Combine("Worlds", id), Id);
            if (fileService.Exist(fullName))
            {
                return (await fileService.Read(fullName)).ToMinecraf64Object<GifContext>();
            }
            else
            {
                var context = New();
                context.UniqueId = id;
                return context;
            }
        }

        /// <summary>
        /// Builds 32 slots per facing, in two rows of 16, with Y starts 0, 20, up to 300. North
        /// slots sit at X 10000 with Z 0 or 20, and west slots at Z 10000 with X 0 or 20.
        /// </summary>
        public static GifContext New()
        {
            GifContext context = new GifContext
            {
                UniqueId = Guid.NewGuid().ToString()
            };

            //---North
            int x = 10000, z = 10000;

            #region Initialize north
            int count = ChuckSize, countZ = 2, lenghtZ = 0, lenghtY = 0;
            for (int i = 0; i < countZ; i++)
            {
                lenghtZ = i * MaxHeight;
                for (int j = 0; j < count; j++)
                {
                    lenghtY = j * MaxHeight;
                    context.NorthAreas.Add(TickingArea.Create(new Position(x, lenghtY, lenghtZ)));
                }
            }
            #endregion

            #region Initialize west
            for (int i = 0; i < countZ; i++)
            {
                lenghtZ = i * MaxHeight;
                for (int j = 0; j < count; j++)
                {
                    lenghtY = j * MaxHeight;
                    context.WestAreas.Add(TickingArea.Create(new Position(lenghtZ, lenghtY, z)));
                }
            }
            #endregion

            #region Initialize south
            // South slots sit at X -10000 with Z 47 or 27, and east slots at Z -10000 with X 47 or
            // 27.
            int startRange = 47;
            for (int i = 0; i < countZ; i++)
            {
                lenghtZ = i * MaxWidth;
                for (int j = 0; j < count; j++)
                {
                    lenghtY = j * MaxHeight;
                    context.SouthAreas.Add(TickingArea.Create(new Position(-x, lenghtY, startRange - lenghtZ)));
                }
            }
            #endregion

            #region Initialize east
            for (int i = 0; i < countZ; i++)
            {
                lenghtZ = i * MaxWidth;
                for (int j = 0; j < count; j++)
                {
                    lenghtY = j * MaxHeight;
                    context.EastAreas.Add(TickingArea.Create(new Position(startRange - lenghtZ, lenghtY, -x)));
                }
            }
            #endregion

            return context;
        }

        /// <summary>
        /// One reserved slot. StartPoint is its corner, and IsBusy with GifId records which GIF, if
        /// any, occupies it.
        /// </summary>
        public class TickingArea
        {
            [JsonProperty("S")]
            public Position StartPoint { get; set; }

            [JsonProperty("B")]
            public bool IsBusy { get; set; }

            [JsonProperty("I")]
            public string GifId { get; set; }

            public static TickingArea Create(Position p) => new TickingArea()
            {
                StartPoint = p
            };
        }
    }
}
