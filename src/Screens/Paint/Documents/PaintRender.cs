/*
 * Builds the blocks of a picture in the craft world relative to the player. For each of Depth
 * layers, it computes one position for each block and each cell of its Scale by Scale square,
 * based on Location (wall or floor) and PlayerOrientation. It queues a SetBlock command for each
 * position, shuffles them, and sends them one by one to ICraftService with a 10 ms pause between
 * them. After all layers it sends the title if one is given and then calls the completion
 * callback. Render runs synchronously, so the calling thread is blocked for at least 10 ms per
 * placed block.
 */
using System.Linq;
using System.Threading;
using PaintCraft.Services;
using System;
using System.Collections.Generic;

namespace PaintCraft.Screens.Paint.Documents
{
    public class PaintRender : PaintDocumentController
    {
        protected override void Render(PaintCraft.Services.Position position, PlayerOrientation orientation, object args)
        {
            // Any other args type places nothing and calls no feedback.
            if (!(args is PaintRenderArgs a))
            {
                return;
            }
            
            int depth = a.Depth;
            int scale = a.Scale;
            int distance = a.Distance;
            PaintLocation location = a.Location;
            string title = a.Title;

            ICraftService service = ServiceProvider.GetService<ICraftService>();
            // The offsets typed with "~" (as in "~ ~ ~-5"), which each block's offset replaces below.
            Position typed = position.Clone();

            for (int layer = 0; layer < depth; layer++)
            {
                List<SetBlock> commands = new List<SetBlock>();

                // Blocks without a BlockEntryId are skipped.
                foreach (var block in Blocks.Where((Block b) => b.BlockEntryId != null))
                {
                    // Each block becomes a Scale by Scale square. Example: a block with X=2 and
                    // Scale=3 gives horizontal picture coordinates 6, 7 and 8.
                    for (int sx = 0; sx < scale; sx++)
                    {
                        for (int sz = 0; sz < scale; sz++)
                        {
                            SetBlock command = new SetBlock() { Type = block.BlockEntryId };

                            // On a wall, the picture's Y is vertical and the depth axis holds
                            // Distance plus the layer. On the floor, layer 0 is at -1 on the
                            // vertical axis, each further layer is one higher, and the picture's Y
                            // runs away from the player, starting at Distance.
                            switch (location)
                            {
                                case PaintLocation.Wall:
                                    // With h the horizontal picture coordinate, v the vertical one
                                    // and d the depth, the offsets are: North (d, v, h); East (-h,
                                    // v, d); West (h, v, -d); South (-d, v, -h). Any other
                                    // orientation uses North. Example: North wall, X=1, Y=2,
                                    // Scale=2, sx=1, sz=0, Distance=5, layer 0 gives Offset(5, 4,
                                    // 3).
                                    switch (orientation)
                                    {
                                        case PlayerOrientation.East:
                                            position.Offset( - (block.Position.X * scale + sx), (block.Position.Y * scale + sz), distance + layer);
                                            break;
                                        case PlayerOrientation.West:
                                            position.Offset((block.Position.X * scale + sx), (block.Position.Y * scale + sz), - distance - layer);
                                            break;
                                        case PlayerOrientation.South:
                                            position.Offset(- distance - layer, (block.Position.Y * scale + sz), -   (block.Position.X * scale + sx));
                                            break;
                                        case PlayerOrientation.North:
                                        default:
                                            position.Offset(distance + layer, (block.Position.Y * scale + sz), (block.Position.X * scale + sx));
                                        break;
                                    }
                                    break;
                                case PaintLocation.Floor:
                                    switch (orientation)
                                    {
                                        case PlayerOrientation.East:
                                            position.Offset(-  (block.Position.X * scale + sx), -1 + layer, distance + (block.Position.Y * scale + sz));
                                            break;
                                        case PlayerOrientation.West:
                                            position.Offset((block.Position.X * scale + sx), -1 + layer, - distance - (block.Position.Y * scale + sz));
                                            break;
                                        case PlayerOrientation.South:
                                            position.Offset(- distance - (block.Position.Y * scale + sz), -1 + layer, -   (block.Position.X * scale + sx));
                                            break;
                                        case PlayerOrientation.North:
                                        default:
                                            position.Offset(distance + (block.Position.Y * scale + sz), -1 + layer, (block.Position.X * scale + sx));
                                        break;
                                    }
                                    break;
                            }

                            // The position is cloned so that each queued command keeps its own
                            // coordinates, and the typed offsets are added back.
                            command.Position = position.Clone().AddOffset(typed.OffsetX, typed.OffsetY, typed.OffsetZ);
                            commands.Add(command);
                        }
                    }
                }

                // Randomize the order to be sure we don't have a specific pattern of setting blocks in craft
                Random rnd = new Random();

                // Each command gets a single random sort key, so OrderBy returns the commands of
                // this layer in shuffled order.
                foreach (SetBlock command in commands.OrderBy((item) => rnd.Next()))
                {
                    service.Execute(command, null);
                    Thread.Sleep(10);
                }
            }

            // The title is sent once after all layers, and only when it is non-empty.
            if (!string.IsNullOrEmpty(title))
            {
                service.Execute(new TitleCommand() { Message = title }, null);
            }
            // The callback is optional and is always called with null.
            a.CompletedFeedback?.Invoke(null);
        }

        /// <summary>
        /// Carries the render settings. A Depth or Scale of 0 places no blocks, but the title and
        /// the callback still run.
        /// </summary>
        public class PaintRenderArgs
        {
            public int Depth { get; set; }
            public int Distance { get; set; }
            public int Scale { get; set; }
            public PaintLocation Location { get; set; }
            public string Title { get; set; }
            public Action<string> CompletedFeedback { get; set; }
        }
    }
}
