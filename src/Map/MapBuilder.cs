/*
 * Builds and runs a 100 by 100 cell tile level: it either carves rooms and connecting corridors
 * into a solid grid or, when preselect is set, opens only the centre cell, then turns each cell
 * into tile sprites, a static physics wall, a minimap texel and a fog texel. Generation works on
 * levelMap through RoomFits, IsValidPath, TracePath and ApplyRoom; the constructor then reads the
 * finished 0/1 grid to fill m_spr, levelMapPhysics, the two texture colour arrays and the pool of
 * empty floor centres from which start, exit and later spawn points are drawn. Each frame Draw
 * renders only cells near the camera, DrawMinimap reveals fog around players and uploads the fog
 * texture, and Update slides a 15-cell window per player, counting in m_enabledMap how many
 * windows cover each cell so HandlePoint can switch wall collision. World positions are in pixels,
 * CELL_SIZE (200) per cell, while tile sprite selection works in half-cell quads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MathTools;
using Renderer;
using PlayerData;
using Enemies;
using Physics;

namespace Map {
    public class MapBuilder {
        /// <summary>
        /// World pixels per grid cell; every conversion between a pixel position and a cell index
        /// multiplies or divides by this, so x = 4100 falls in cell 20.
        /// </summary>
        public const int CELL_SIZE = 200;
        /// <summary>
        /// Texels per cell on the minimap texture; the texel index loops and the marker maths
        /// multiply by it, and with 1 each cell is exactly one texel.
        /// </summary>
        private const int MAP_CELL_SCALE = 1;
        /// <summary>
        /// Half-width in cells of the fog square that ClearFogArea reveals around each player; 4
        /// gives an 8 by 8 block of texels.
        /// </summary>
        private const int MAP_CLEAR_RADIUS = 4;
        private const int AQUA_RADIUS = 1;

        /// <summary>
        /// Signature shared by IsFull and NotFull, so GetWorldSprite can run one set of neighbour
        /// patterns that asks "is this neighbour the same kind as this quad" for both walls and
        /// floors.
        /// </summary>
        public delegate bool Fullness( float x, float y );

        /// <summary>
        /// Suffixes appended to map_file to name a tile sheet; GetWorldSprite picks inner or outer
        /// depending on the corner pattern it matches.
        /// </summary>
        private const string FLOOR_IMG_INNER = "FloorInner";
        private const string FLOOR_IMG_OUTER = "FloorOuter";
        private const string WALL_IMG_INNER  = "WallInner";
        private const string WALL_IMG_OUTER  = "WallOuter";

        #region Level S

        /// <summary>
        /// Path prefixes of the per-theme tile sheets; the constructor copies one into map_file
        /// according to the level type.
        /// </summary>
        private const string MAP_TREE   = @"images/walls/tree";
        private const string MAP_ICE    = @"images/walls/Ice";
        private const string MAP_DUNGEON = @"images/walls/Dungeon";
        private const string MAP_TEMPLE = @"images/walls/Temple";
        private const string MAP_CANYON = @"images/walls/canyon";
      
        #endregion

        /// <summary>
        /// Width and height of the cell grid. GetWorldSprite also uses it as the 100-pixel size of
        /// one tile in the sheets, which equals half of CELL_SIZE.
        /// </summary>
        private const int MAPDIM = 100;

        /// <summary>
        /// Centres, in world pixels, of floor cells not yet handed out; the constructor takes the
        /// start and exit from it, removes points near the start, and PullEmpty takes the rest.
        /// </summary>
        private List<Vector2> empties;

        /// <summary>
        /// Tile-sheet path prefix chosen by level type; the FLOOR_ and WALL_ suffixes are appended
        /// to it when images are fetched.
        /// </summary>
        private string map_file;

        //this is stored in this format    [x][y] // not [y][x]
        private int[,] levelMap;
        
        /// <summary>
        /// Static wall body per cell, indexed [worldX, worldY]; null for floor cells and for walls
        /// surrounded on every side, which is what IsOnClearGround tests.
        /// </summary>
        private PhysicalRepresentation[,] levelMapPhysics;
        /// <summary>
        /// Room templates: 0 becomes floor, 2 becomes the room's border carrying the room index,
        /// and 1 leaves the map cell underneath untouched.
        /// </summary>
        private List<int[,]> mapBlocks;

        /// <summary>
        /// Tile sprites per cell, indexed [worldX, worldY], filled by AddWall and AddFloor; an
        /// entry stays null when the cell got no sprite, and Draw and HandlePoint test for that.
        /// </summary>
        private List<RenderSprite>[,] m_spr;


        /// <summary>
        /// Minimap texture with one texel per cell; m_texColors holds its colours on the CPU side.
        /// </summary>
        private Texture2D m_tex;
        /// <summary>
        /// Fog overlay of the same size; DrawMinimap re-uploads m_texFogColors to it every frame
        /// after revealing areas.
        /// </summary>
        private Texture2D m_texFog;
        private RenderSprite m_sprMap;
        private RenderSprite m_sprFog;
        /// <summary>
        /// One marker per controller id, so Player.GetControllerId must return 0 to 3.
        /// </summary>
        private RenderSprite[] m_sprMapPlayerPoint;

        /// <summary>
        /// Texel colours in row-major order, index y * MAPDIM + x; a fog texel counts as revealed
        /// once it equals the matching entry of m_texColors.
        /// </summary>
        private Color[] m_texFogColors;
        private Color[] m_texColors;

        /// <summary>
        /// Start and exit are floor-cell centres in world pixels, both taken out of empties.
        /// </summary>
        private Vector2 m_vStartPoint;
        private RenderSprite m_sprMapStart;
        private RenderSprite m_sprMapEnd;
        private Vector2 m_vEndPoint;

        /// <summary>
        /// Backdrop square recentred on the camera in Draw; its tint is set from the level type.
        /// </summary>
        private RenderSprite m_bg;

        private int m_iLevelNum;

        /// <summary>
        /// Per-cell count of player windows covering the cell, kept by Update and read by
        /// HandlePoint and IsInEnabledRange. It is static, so building a new MapBuilder replaces
        /// the grid that IsInEnabledRange reads.
        /// </summary>
        private static byte[,] m_enabledMap;

        /// <summary>
        /// First cell column and row of each player's current and previous 15-cell window;
        /// allocated on the first Update with one slot per player.
        /// </summary>
        private int[] startX;
        private int[] startY;
        private int[] lastStartX;
        private int[] lastStartY;

        private LEVEL_TYPES m_type;

        /// <summary>
        /// Order matters: levelMap must be complete before any sprite, body or texel is built,
        /// because GetWorldSprite, CreatePhysicalWall and DistToClosestFloor all read neighbour
        /// cells; empties is filled only during the cell loop, so start and exit can be chosen only
        /// after it. With preselect the level is one open cell in a solid grid and the exit equals
        /// the start.
        /// </summary>
        public MapBuilder( bool preselect, LEVEL_TYPES type, int levelNum ) {
            m_iLevelNum = levelNum;

            m_type = type;

            m_bg = SpriteManager.GetSprite( "images/whitesquare", new Vector2( ), -1100 );
            m_bg.SurfaceScale = new Vector2( 1280, 1280 );

            // The canyon tint is the base colour divided by 3.9 and truncated to bytes: (255, 183,
            // 113) becomes (65, 46, 28). Level types not listed keep the sprite's default colour.
            if ( type == LEVEL_TYPES.CANYON )
                m_bg.Color = new Color( ( byte )( 255.0 / 3.9 ), ( byte )( 183.0 / 3.9 ), ( byte )( 113.0 / 3.9 ) );
            else if ( type == LEVEL_TYPES.DUNGEON )
                m_bg.Color = new Color( 52, 47, 43 );
            else if ( type == LEVEL_TYPES.FOREST )
                m_bg.Color = new Color( 115, 157, 86 );
            else if ( type == LEVEL_TYPES.ICE )
                m_bg.Color = new Color( 175, 199, 202 );
            else if ( type == LEVEL_TYPES.PYRAMID )
                m_bg.Color = new Color( 222, 200, 150 );

            // Any level type not matched here uses the canyon sheet.
            if ( type == LEVEL_TYPES.ICE )
                map_file = MAP_ICE;
            else if ( type == LEVEL_TYPES.FOREST )
                map_file = MAP_TREE;
            else if ( type == LEVEL_TYPES.DUNGEON )
                map_file = MAP_DUNGEON;
            else if ( type == LEVEL_TYPES.PYRAMID )
                map_file = MAP_TEMPLE;
            else
                map_file = MAP_CANYON;
            
            // Allocated before generation because AddWall fills it from the cell loop below.
            levelMapPhysics = new PhysicalRepresentation[ MAPDIM, MAPDIM ];

            if ( !preselect ) {

                // Templates must exist before GenerateMapPoints, which places them.
                GenerateMapBlocks( );
                GenerateMapPoints( );
             
            } else {

                // Preselect layout: every cell is wall except the centre (50, 50), giving exactly
                // one floor cell and one entry in empties.
                levelMap = new int[ MAPDIM, MAPDIM ];

                for ( int i = 0; i < MAPDIM; i++ ) {

                    for ( int j = 0; j < MAPDIM; j++ ) {
                        
                        if ( i == MAPDIM / 2 && j == MAPDIM / 2 ) {
                            levelMap[ i, j ] = 0;
                        } else {
                            levelMap[i, j] = 1;
                        }     
                    }
                }
            }

           

            // Sized from levelMap, which both branches above create.
            m_spr = new List<RenderSprite>[ levelMap.GetLength( 0 ), levelMap.GetLength( 1 ) ];

            m_texColors = new Color[ MAPDIM * MAPDIM ];
            m_tex = new Texture2D( SceneRenderer.GetGraphicsDevice( ), levelMap.GetLength( 0 ), levelMap.GetLength( 1 ) );
            m_tex.GetData<Color>( m_texColors );

            m_texFogColors = new Color[ MAPDIM * MAPDIM ];
            m_texFog = new Texture2D( SceneRenderer.GetGraphicsDevice( ), levelMap.GetLength( 0 ), levelMap.GetLength( 1 ) );
            m_texFog.GetData<Color>( m_texFogColors );

            empties = new List<Vector2>( );

            // Replaces the shared static grid; every count starts at zero.
            m_enabledMap = new byte[ MAPDIM, MAPDIM ];
                       

            // Alpha used for every minimap and fog texel, so both layers stay translucent.
            byte fogA = 180;

            // i is the world column and j the world row: levelMap is read as [j, i] and the texel
            // index is i + MAPDIM * j, matching IsFull, which reads levelMap[y, x].
            for ( int i = 0; i < MAPDIM; i++ ) {
                for ( int j = 0; j < MAPDIM; j++ ) {

                    m_enabledMap[ j, i ] = 0;

                    if ( levelMap[ j, i ] == 1 ) {
                        // Sums the neighbour values; the grid holds only 0 and 1 here, so this
                        // counts wall neighbours.
                        int numAround = NumWallsAround( j, i );

                        bool enclosed = false;

                        // A wall is enclosed when every neighbour that exists is a wall: 8 inside
                        // the grid, 5 on an edge, 3 in a corner. Enclosed walls get no sprites and
                        // no physics body.
                        if ( numAround == 8 ) {
                            enclosed = true;
                        }
                        else if ( numAround == 5 && ( i == 0 || j == 0 || i == MAPDIM - 1 || j == MAPDIM - 1 ) ) {
                            enclosed = true;
                        }
                        if( numAround == 3 && ( i == 0 || i == MAPDIM - 1 ) && ( j == 0 || j == MAPDIM - 1 ) ) {
                            enclosed = true;
                        }
                        
                        if( !enclosed ) {
                            AddWall( i, j );
                        }

                        // Distance in cells to the nearest floor, 1 to 4, or 5 when none is found.
                        // It shades walls on the minimap: a wall beside a floor gets grey 0.2, one
                        // four cells away 0.8.
                        float dist = DistToClosestFloor( j, i, 5 );

                        // Walls far from any floor show as black on the map with a fully
                        // transparent fog texel; walls near floor get a translucent black fog
                        // texel that hides them until revealed.
                        Color mapColor = Color.Black;
                        mapColor.A = fogA;
                        Color fogColor = Color.Black;
                        fogColor.A = 0;

                        if ( dist < 5 ) {
                            mapColor =  new Color( new Vector3( dist / 5 ) );
                            mapColor.A = fogA;

                            fogColor.A = fogA;
                        }

                        for ( int l = 0; l < MAP_CELL_SCALE; l++ ) {
                            for ( int k = 0; k < MAP_CELL_SCALE; k++ ) {

                                // With MAP_CELL_SCALE 1 this is i + MAPDIM * j, so cell (3, 2)
                                // lands at texel index 203.
                                int bas = i + l + MAPDIM * j + k * MAPDIM;

                                m_texColors[bas] = mapColor;

                                m_texFogColors[bas] = fogColor;
                                    
                            }
                        }

                    }
                    else {
                        // Floor cells always get sprites, since GetWorldSprite's fallback returns
                        // one for any quad that is not full, so m_spr is non-null for every floor
                        // cell.
                        AddFloor( i, j );

                        for ( int l = 0; l < MAP_CELL_SCALE; l++ ) {
                            for ( int k = 0; k < MAP_CELL_SCALE; k++ ) {

                                int bas = i + l + MAPDIM * j + k * MAPDIM;

                                // Floor texels are white, red 255, which ClearFogArea uses to tell
                                // floor from wall when it paints the aqua frontier; the fog texel
                                // starts as translucent black.
                                m_texColors[bas] = Color.White;
                                m_texColors[ bas ].A = fogA;

                                m_texFogColors[ bas ] = new Color( );
                                m_texFogColors[ bas ].A = fogA;
                            }
                        }
                    }
                    HandlePoint( j, i );
                }
            }
            // Uploads both colour arrays once; later fog changes are uploaded in DrawMinimap.
            m_tex.SetData<Color>( m_texColors );
            m_texFog.SetData<Color>( m_texFogColors );

            // Registers the textures under names so SpriteManager.GetSprite can build sprites from
            // them.
            SpriteManager.SetSpecialPage( m_tex, "mapCustom" );
            SpriteManager.SetSpecialPage( m_texFog, "mapCustomFog" );

            m_sprMap = SpriteManager.GetSprite( "mapCustom", new Vector2( ), DepthConsts.HUD_MAP );
            m_sprFog = SpriteManager.GetSprite( "mapCustomFog", new Vector2( ), DepthConsts.HUD_MAP_PLAYER + .01f );

            m_sprMapPlayerPoint = new RenderSprite[ 4 ];

            for ( int i = 0; i < 4; i++ ) {
                m_sprMapPlayerPoint[ i ] = SpriteManager.GetSprite( "images/playerpoint", new Vector2( ), ( DepthConsts.HUD_MAP_PLAYER - 5 ) * 2 );
                m_sprMapPlayerPoint[i].SurfaceScale = new Vector2(2, 2);
                m_sprMapPlayerPoint[ i ].Color = GSymbols.PLAYER_COLORS[i];
            }

            // The start is a random floor centre; removing it keeps PullEmpty from returning it.
            m_vStartPoint = empties[ ( int )SceneRenderer.GetRand( 0, empties.Count ) ];
            empties.Remove( m_vStartPoint );

            List<Vector2> nearStartEmpties = new List<Vector2>( );

            if ( preselect ) {

                m_vEndPoint = m_vStartPoint;

            }
            else {

                // The exit starts as the first floor found in loop order and is replaced by
                // farther candidates below; dist holds its distance from the start.
                m_vEndPoint = empties[ 0 ];

                float dist = ( m_vEndPoint - m_vStartPoint ).Length( );

                // Points closer to the start than SteadyMover.ENABLED_DIST + 100 pixels are
                // collected here and removed from empties afterwards, so later spawns from
                // PullEmpty never land that close to the start.
                float minDist = SteadyMover.ENABLED_DIST + 100;
                foreach ( Vector2 v in empties ) {

                    float thisDist = ( v - m_vStartPoint ).Length( );
                    // Checks run in order: near points are set aside; a point more than twice the
                    // current exit distance always becomes the exit; a point merely farther
                    // replaces it with probability 0.01. With dist 1000, a candidate at 2500 is
                    // always taken and one at 1500 rarely.
                    if ( thisDist < minDist ) {
                        nearStartEmpties.Add( v );
                    }
                    else if ( thisDist > 2 * dist ) {
                        m_vEndPoint = v;
                        dist = thisDist;
                    }
                    else if ( thisDist > dist ) {
                        if ( SceneRenderer.GetRand( 0, 1 ) < .01f ) {
                            m_vEndPoint = v;
                            dist = thisDist;
                        }
                    }

                }

                foreach ( Vector2 v in nearStartEmpties ) {
                    empties.Remove( v );

                }
                // The exit leaves the pool too, so nothing spawns on it.
                empties.Remove( m_vEndPoint );
            }

            // Exit marker added to the exit cell's sprite list so Draw shows it with that cell;
            // the exit (700, 900) goes into list [3, 4], which exists because the exit is a floor
            // cell.
            m_spr[ ( int )m_vEndPoint.X / CELL_SIZE, ( int )m_vEndPoint.Y / CELL_SIZE ].Add( SpriteManager.GetSprite(
                "images/fullspritesheet",
                new Rectangle( 191, 417, CELL_SIZE, CELL_SIZE ),
                m_vEndPoint, -90 ) );

            // Minimap markers for start and exit; DrawMinimap positions them each frame.
            m_sprMapStart = SpriteManager.GetSprite( "images/startPoint", new Vector2( ), DepthConsts.HUD_MAP_PLAYER * 2 );
            m_sprMapStart.Color = Color.Lime;

            m_sprMapEnd = SpriteManager.GetSprite( "images/endPoint", new Vector2( ), DepthConsts.HUD_MAP_PLAYER * 2 );
            m_sprMapEnd.Color = Color.Red;
        }

        /// <summary>
        /// Inclusive world bounds in pixels, 0 to 20000 on both axes.
        /// </summary>
        public static bool IsInMapRange( Vector2 v ) {
            float maxDim = MAPDIM * CELL_SIZE;
            return ( v.X >= 0 && v.X <= maxDim && v.Y >= 0 && v.Y <= maxDim );
        }
        /// <summary>
        /// True for floor cells and for enclosed walls, which have no body. No bounds check, so v
        /// must lie inside the grid.
        /// </summary>
        public bool IsOnClearGround( Vector2 v ) {
            return levelMapPhysics[ ( int )v.X / CELL_SIZE, ( int )v.Y / CELL_SIZE ] == null;

        }

        /// <summary>
        /// Scans square rings of growing radius around (x, y) in levelMap index order and returns
        /// the first radius holding a cell at or below 0. Each side visits offsets -radius to
        /// radius - 1, so the corner at (+radius, +radius) is not visited, and the &gt; 0 tests
        /// mean row and column 0 are never examined. Returns maxLim when nothing is found; radius
        /// itself only reaches maxLim - 1.
        /// </summary>
        public float DistToClosestFloor( int x, int y, int maxLim ) {
            for ( int radius = 1; radius < maxLim; radius++ ) {
                for ( int M = -radius; M < radius; M++ ) {
                    
                    if ( ( x + M ) > 0 && ( x + M ) < levelMap.GetLength( 0 ) &&
                        y - radius > 0 && levelMap[ x + M, y - radius ] <= 0 ) {
                        return radius;
                    }
                    if ( ( x + M ) > 0 && ( x + M ) < levelMap.GetLength( 0 ) &&
                          y + radius < levelMap.GetLength( 1 ) && levelMap[ x + M, y + radius ] <= 0 ) {
                        return radius;
                    }

                    if ( ( y + M ) > 0 && ( y + M ) < levelMap.GetLength( 1 ) &&
                         x - radius > 0 && levelMap[ x - radius, y + M ] <= 0 ) {
                        return radius;
                    }
                    if ( ( y + M ) > 0 && ( y + M ) < levelMap.GetLength( 1 ) &&
                        x + radius < levelMap.GetLength( 0 ) && levelMap[ x + radius, y + M ] <= 0 ) {
                        return radius;
                    }


                }
            }

            return maxLim;

        }

        # region Remove Level S

        /// <summary>
        /// Fills mapBlocks with the eight room templates. The first index of each literal runs
        /// along levelMap's first index in RoomFits and ApplyRoom, so a literal of 5 rows and 7
        /// columns spans 5 cells on that axis.
        /// </summary>
        public void GenerateMapBlocks( ) {
            mapBlocks = new List<int[,]>( 10 );

            int[,] mapBlock = { { 2, 2, 2, 2, 2, 2, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 2, 2, 2, 2, 2, 2 } };

            mapBlocks.Add( mapBlock );

            int[,] mapBlock2 = { { 2, 2, 2, 2, 2, 2, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 0, 2 }, 
                                { 2, 2, 2, 2, 2, 2, 2 } };

            mapBlocks.Add( mapBlock2 );

            int[,] mapBlock3 = { { 2, 2, 2, 2, 2, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 0, 0, 0, 0, 2 }, 
                                { 2, 2, 2, 2, 2, 2 } };

            mapBlocks.Add( mapBlock3 );

            // Templates may use 1 outside their outline, as in this stepped shape, so those map
            // cells keep whatever they already hold.
            int[,] mapBlock6 = {{1, 1, 1, 1, 2, 2, 1, 1, 1, 1}, 
                                {1, 1, 1, 2, 0, 0, 2, 1, 1, 1}, 
                                {1, 1, 2, 0, 0, 0, 0, 2, 1, 1}, 
                                {1, 2, 0, 0, 0, 0, 0, 0, 2, 1}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 2, 2, 2, 2, 2, 2, 2, 2, 2}};

            mapBlocks.Add( mapBlock6 );

            int[,] mapBlock7 = { {1, 1, 1, 1, 2, 2, 1, 1, 1, 1}, 
                                {1, 1, 1, 2, 0, 0, 2, 1, 1, 1}, 
                                {1, 1, 2, 0, 0, 0, 0, 2, 1, 1}, 
                                {1, 2, 0, 0, 0, 0, 0, 0, 2, 1}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {1, 2, 0, 0, 0, 0, 0, 0, 2, 1}, 
                                {1, 1, 2, 0, 0, 0, 0, 2, 1, 1}, 
                                {1, 1, 1, 2, 0, 0, 2, 1, 1, 1}, 
                                {1, 1, 1, 1, 2, 2, 1, 1, 1, 1}};

            mapBlocks.Add( mapBlock7 );


            int[,] mapBlock4 = {{2, 2, 2, 2, 2, 1, 1, 1, 1}, 
                                {2, 0, 0, 0, 2, 1, 1, 1, 1}, 
                                {2, 0, 0, 0, 2, 1, 1, 1, 1}, 
                                {2, 0, 0, 0, 2, 2, 2, 2, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 2, 2, 2, 2, 2, 2, 2, 2}};

            mapBlocks.Add( mapBlock4 );

            int[,] mapBlock5 = {{2, 2, 2, 2, 1, 2, 2, 2, 2}, 
                                {2, 0, 0, 2, 1, 2, 0, 0, 2}, 
                                {2, 0, 0, 2, 1, 2, 0, 0, 2}, 
                                {2, 0, 0, 2, 2, 2, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 2, 2, 2, 2, 2, 2, 2, 2}};

            mapBlocks.Add( mapBlock5 );

            int[,] mapBlock8 = {{1, 1, 1, 1, 2, 2, 2, 2, 2}, 
                                {1, 1, 1, 1, 2, 0, 0, 0, 2}, 
                                {1, 1, 1, 1, 2, 0, 0, 0, 2}, 
                                {2, 2, 2, 2, 2, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 0, 0, 0, 0, 0, 0, 0, 2}, 
                                {2, 2, 2, 2, 2, 2, 2, 2, 2}};

            mapBlocks.Add( mapBlock8 );


        }
        #endregion

        /// <summary>
        /// Resets levelMap to solid wall and carves rooms into it. While RoomAndPathMapMaker runs,
        /// cell values mean: 1 untouched wall, 0 room floor, -1 corridor, and 2 or more a room
        /// border holding that room's index (room i uses i + 2).
        /// </summary>
        public void GenerateMapPoints( ) {


            levelMap = new int[ MAPDIM, MAPDIM ];

            List<Vector2> borderList = new List<Vector2>( );

            for ( int i = 0; i < MAPDIM; i++ ) {
                for ( int j = 0; j < MAPDIM; j++ ) {
                    levelMap[ i, j ] = 1;

                    if ( !( i == 0 || j == 0 || i == MAPDIM - 1 || j == MAPDIM - 1 ) )
                        borderList.Add( new Vector2( i, j ) );
                }
            }
            
            #region Remove Level S
            
            RoomAndPathMapMaker( ); 

            #endregion

        }

        #region Remove Level S

        /// <summary>
        /// Places numRooms rooms by walking outward from the centre, links each room after the
        /// first to an existing border or corridor cell, then traces 10 extra corridors and finally
        /// collapses the grid to 0 floor and 1 wall.
        /// </summary>
        private void RoomAndPathMapMaker( ) {

            List<Vector2> borderList = new List<Vector2>( );

            int numRooms = 16;

            // Room count: level 0 gets 3, levels 1 to 29 get 5 + floor(level * 11 / 30), so level
            // 15 gets 10, and level 30 and above keep 16.
            if ( m_iLevelNum == 0 ) {
                numRooms = 3;
            } else if ( m_iLevelNum < 30 ) {
                numRooms = 5 + ( int )( m_iLevelNum / 30f * 11f );
            }

            for ( int i = 0; i < numRooms; i++ ) {

                // A step of length 3 in a random direction. Rotate writes the rotated vector into
                // step, and v is then reset to the centre (50,50).
                Vector2 v = new Vector2( 0, -3 );

                Vector2 step = new Vector2( );
                VectorTools.Rotate(ref v, SceneRenderer.GetRand( 0, ( float )Math.PI * 2 ), ref step );

                v = new Vector2( MAPDIM / 2 );

                // Each room picks a random template, so templates can repeat.
                int index = ( int )SceneRenderer.GetRand( 0, mapBlocks.Count( ) );

                // Walks from the centre in steps of 3 until the template fits on untouched wall or
                // the point leaves the interior 1..98; the direction is fixed for this room, so
                // the walk can run off the grid and the room is then skipped.
                while ( !RoomFits( v, mapBlocks[ index ] ) && ( v.X > 0 && v.X < MAPDIM - 1 &&
                    v.Y > 0 && v.Y < MAPDIM - 1 ) ) {
                    // we do not want self intersection
                    v += step;
                }

                // Only a point still inside the interior means the walk stopped because the room
                // fits.
                if ( v.X > 0 && v.X < MAPDIM - 1 && v.Y > 0 && v.Y < MAPDIM - 1 ) {

                    // we found an open space which fits the room we are placing
                    // Now its time to create a path to this place.

                    List<Vector2> theValidStarts = new List<Vector2>( );

                    // The first room needs no corridor; later rooms connect to something already
                    // carved.
                    if ( i > 0 ) {
                        for ( int A = 1; A < MAPDIM; A++ ) {
                            for ( int B = 1; B < MAPDIM; B++ ) {

                                // Candidates are border cells (index 2 or more) and corridor cells
                                // (-1) whose straight line to the new room's centre crosses only
                                // untouched wall or cells with the candidate's own value. So a
                                // border start may run along its own room's border but never
                                // through floor, and a corridor start may follow other corridors.
                                if ( levelMap[ A, B ] != 0 && levelMap[ A, B ] != 1
                                    && IsValidPath( new Vector2( A, B ), v, levelMap[ A, B ], i + 2 ) ) {
                                    theValidStarts.Add( new Vector2( A, B ) );


                                    // A candidate within 10 cells of the centre is added a second
                                    // time, doubling its chance in the random pick below.
                                    if ( ( theValidStarts.Last( ) - v ).Length( ) < 10 ) {
                                        theValidStarts.Add( new Vector2( A, B ) );
                                    }
                                    if ( ( theValidStarts.Last( ) - v ).Length( ) > 400 ) {
                                        theValidStarts.Add( new Vector2( A, B ) );
                                    }

                                }

                            }
                        }
                        // FindValidTraceStart may move the chosen start one cell diagonally into
                        // open space before tracing.
                        Vector2 validTraceStart = FindValidTraceStart( theValidStarts[ ( int )SceneRenderer.GetRand( 0, theValidStarts.Count() ) ] );
                        // The corridor is carved as -1 before the room is stamped; ApplyRoom
                        // writes borders only over cells above 0, so corridor cells crossing the
                        // new border stay -1 and become a doorway after the final collapse.
                        TracePath( validTraceStart, v, 2, i + 2, borderList );
                    }
                    // Stamps the room with index i + 2, the same endIndex the corridor check used.
                    ApplyRoom( v, mapBlocks[ index ], i + 2, borderList );
                }

            }

            // Candidates for the extra corridors: every border and corridor cell.
            List<Vector2> possibles = new List<Vector2>( );

            for ( int i = 0; i < MAPDIM; i++ ) {
                for ( int j = 0; j < MAPDIM; j++ ) {
                    if ( levelMap[ i, j ] != 0 && levelMap[ i, j ] != 1 ) {
                        possibles.Add( new Vector2( i, j ) );
                    }
                }
            }

            // Ten extra corridors, each from a random candidate to a point offset by between 2 and
            // 5 cells in +x and +y, which can join areas the room loop did not link directly.
            int numConnections = 10;

            for ( int i = 0; i < numConnections; i++ ) {

                int selection = ( int )SceneRenderer.GetRand( 0, possibles.Count );
                Vector2 endPoint = possibles[ selection ] +
                    new Vector2( SceneRenderer.GetRand( 2, 5 ), SceneRenderer.GetRand( 2, 5 ) );

                Vector2 validTraceStart = FindValidTraceStart( possibles[ selection ] );

                TracePath( validTraceStart, endPoint, 2, i + 2, borderList );

                // Removing the chosen cell keeps it from being picked twice.
                possibles.RemoveAt( selection );

            }

            // Collapse: anything above 0 (wall or room border) becomes wall 1, while floor 0 and
            // corridor -1 both become floor 0.
            for ( int i = 0; i < MAPDIM; i++ ) {
                for ( int j = 0; j < MAPDIM; j++ ) {
                    if ( levelMap[ i, j ] > 0 ) {
                        levelMap[ i, j ] = 1;
                    } else {
                        levelMap[ i, j ] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// When the point and its four orthogonal neighbours are all above 0, as at the outer
        /// corner of a room border, it moves one cell diagonally to the first neighbour at or below
        /// 0, trying (+1,+1), (+1,-1), (-1,+1), (-1,-1) in that order. Otherwise, or when no
        /// diagonal is open, the point comes back unchanged. Neighbours are read without bounds
        /// checks, so the point must be at least one cell from the grid edge.
        /// </summary>
        public Vector2 FindValidTraceStart( Vector2 tracePoint ) {
            if ( levelMap[ ( int )tracePoint.X, ( int )tracePoint.Y ] > 0 &&
                levelMap[ ( int )tracePoint.X + 1, ( int )tracePoint.Y ] > 0 &&
                levelMap[ ( int )tracePoint.X - 1, ( int )tracePoint.Y ] > 0 &&
                levelMap[ ( int )tracePoint.X, ( int )tracePoint.Y + 1 ] > 0 &&
                levelMap[ ( int )tracePoint.X, ( int )tracePoint.Y - 1 ] > 0 ) {
                if ( levelMap[ ( int )tracePoint.X + 1, ( int )tracePoint.Y + 1 ] <= 0 ) {
                    tracePoint += new Vector2( 1, 1 );
                } else if ( levelMap[ ( int )tracePoint.X + 1, ( int )tracePoint.Y - 1 ] <= 0 ) {
                    tracePoint += new Vector2( 1, -1 );
                }

                else if ( levelMap[ ( int )tracePoint.X - 1, ( int )tracePoint.Y + 1 ] <= 0 ) {
                    tracePoint += new Vector2( -1, 1 );

                }

                else if ( levelMap[ ( int )tracePoint.X - 1, ( int )tracePoint.Y - 1 ] <= 0 ) {
                    tracePoint += new Vector2( -1, -1 );
                }
            }
            return tracePoint;
        }

        /// <summary>
        /// The template's top-left corner is the rounded pos minus half its size; Math.Round rounds
        /// halves to even, so a 7-wide template at 50 starts at round(46.5) = 46 and covers 46 to
        /// 52. Every template cell must lie in the interior 1..98, and every template cell other
        /// than 1 must cover untouched wall, so a new room cannot overlap floor, corridors or
        /// another room's border.
        /// </summary>
        bool RoomFits( Vector2 pos, int[,] roomGeom ) {

            int dimX = roomGeom.GetLength( 0 );
            int dimY = roomGeom.GetLength( 1 );

            int left = ( int )Math.Round( ( pos.X - ( dimX / 2f ) ) );
            int top = ( int )Math.Round( ( pos.Y - ( dimY / 2f ) ) );

            for ( int i = 0; i < dimX; i++ ) {
                for ( int j = 0; j < dimY; j++ ) {
                    if ( left + i <= 0 || left + i >= MAPDIM - 1 || top + j <= 0 || top + j >= MAPDIM - 1 ) {
                        return false;
                    }
                    if ( roomGeom[ i, j ] != 1 ) {
                        if ( levelMap[ left + i, top + j ] != 1 ) {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
        /// <summary>
        /// Read-only twin of TracePath: walks the same two rasterised passes and returns false as
        /// soon as a cell lies outside the interior 1..98 or holds a value other than 1, startIndex
        /// or endIndex. Reaching an endIndex cell ends that pass early.
        /// </summary>
        bool IsValidPath( Vector2 startPoint, Vector2 endPoint, int startIndex, int endIndex ) {

            float deltaX = endPoint.X - startPoint.X;
            float deltaY = endPoint.Y - startPoint.Y;

            // Shifting the end 0.01 upward makes |deltaX| and |deltaY| differ, including when
            // start equals end and both were zero. Example: start (10, 10), end (20, 20) becomes
            // (20, 19.99), slope 0.999, and at i = 5 the row is floor(14.995) = 14.
            if ( Math.Abs( deltaX ) == Math.Abs( deltaY ) ) {
                endPoint -= new Vector2( 0, .01f );
                deltaX = endPoint.X - startPoint.X;
                deltaY = endPoint.Y - startPoint.Y;

            }

            // The first pass steps one column at a time and computes the row from the slope; the
            // second steps rows and computes the column, so both steep and shallow lines get
            // connected cells. Columns run from the start's up to, but not including, the end's.
            if ( startPoint.X < endPoint.X ) {
                for ( int i = 0; i < endPoint.X - ( int )startPoint.X; i++ ) {
                    float yVal = startPoint.Y + ( ( deltaY / deltaX ) * i );

                    // Rounding goes back toward the start's row: floor when the row grows along
                    // the walk, ceiling when it shrinks; the other three loops follow the same
                    // rule.
                    if ( deltaY > 0 ) {
                        yVal = ( float )Math.Floor( yVal );
                    } else {
                        yVal = ( float )Math.Ceiling( yVal );
                    }

                    if ( ( int )startPoint.X + i <= 0 || ( int )startPoint.X + i >= MAPDIM - 1 ||
                        ( int )yVal <= 0 || ( int )yVal >= MAPDIM - 1 ) {
                        return false;
                    }

                    int mapSpot = levelMap[ ( int )startPoint.X + i, ( int )yVal ];

                    if ( mapSpot != 1 && mapSpot != startIndex && mapSpot != endIndex ) {
                        return false;
                    }

                    if ( mapSpot == endIndex )
                        break;

                }
            } else {
                for ( int i = 0; i < ( int )( startPoint.X ) - endPoint.X; i++ ) {
                    float yVal = startPoint.Y - ( ( deltaY / deltaX ) * i );

                    if ( deltaY > 0 ) {
                        yVal = ( float )Math.Floor( yVal );
                    } else {
                        yVal = ( float )Math.Ceiling( yVal );
                    }

                    if ( ( int )startPoint.X - i <= 0 || ( int )startPoint.X - i >= MAPDIM - 1 ||
                        ( int )yVal <= 0 || ( int )yVal >= MAPDIM - 1 ) {
                        return false;
                    }

                    int mapSpot = levelMap[ ( int )startPoint.X - i, ( int )yVal ];

                    if ( mapSpot != 1 && mapSpot != startIndex && mapSpot != endIndex ) {
                        return false;
                    }

                    if ( mapSpot == endIndex )
                        break;
                }
            }

            if ( startPoint.Y < endPoint.Y ) {
                for ( int i = 0; i < endPoint.Y - ( int )startPoint.Y; i++ ) {
                    float xVal = startPoint.X + ( ( deltaX / deltaY ) * i );

                    if ( deltaX > 0 ) {
                        xVal = ( float )Math.Floor( xVal );
                    } else {
                        xVal = ( float )Math.Ceiling( xVal );
                    }

                    if ( ( int )xVal <= 0 || ( int )xVal >= MAPDIM - 1 ||
                        ( int )startPoint.Y + i <= 0 || ( int )startPoint.Y + i >= MAPDIM - 1 ) {
                        return false;
                    }

                    int mapSpot = levelMap[ ( int )xVal, ( int )startPoint.Y + i ];

                    if ( mapSpot != 1 && mapSpot != startIndex && mapSpot != endIndex ) {
                        return false;
                    }

                    if ( mapSpot == endIndex )
                        break;

                }
            } else {
                for ( int i = 0; i < ( int )( startPoint.Y ) - endPoint.Y; i++ ) {
                    float xVal = startPoint.X - ( ( deltaX / deltaY ) * i );

                    if ( deltaX > 0 ) {
                        xVal = ( float )Math.Floor( xVal );
                    } else {
                        xVal = ( float )Math.Ceiling( xVal );
                    }

                    if ( ( int )xVal <= 0 || ( int )xVal >= MAPDIM - 1 ||
                        ( int )startPoint.Y - i <= 0 || ( int )startPoint.Y - i >= MAPDIM - 1 ) {
                        return false;
                    }

                    int mapSpot = levelMap[ ( int )xVal, ( int )startPoint.Y - i ];

                    if ( mapSpot != 1 && mapSpot != startIndex && mapSpot != endIndex ) {
                        return false;
                    }

                    if ( mapSpot == endIndex )
                        break;
                }
            }

            return true;
        }

        /// <summary>
        /// Carves the line from startPoint to endPoint with the same two passes and rounding as
        /// IsValidPath but without checking contents: every visited interior cell is appended to
        /// borderList and, unless already floor, set to -1. Cells outside the interior 1..98 are
        /// skipped, so the line is clipped rather than rejected. Returns true in every case.
        /// </summary>
        bool TracePath( Vector2 startPoint, Vector2 endPoint, int startIndex, int endIndex, List<Vector2> borderList ) {

            float deltaX = endPoint.X - startPoint.X;
            float deltaY = endPoint.Y - startPoint.Y;

            if ( Math.Abs( deltaX ) == Math.Abs( deltaY ) ) {
                endPoint -= new Vector2( 0, .01f );
                deltaX = endPoint.X - startPoint.X;
                deltaY = endPoint.Y - startPoint.Y;

            }

            if ( startPoint.X < endPoint.X ) {
                for ( int i = 0; i < endPoint.X - ( int )startPoint.X; i++ ) {
                    float yVal = startPoint.Y + ( ( deltaY / deltaX ) * i );

                    if ( deltaY > 0 ) {
                        yVal = ( float )Math.Floor( yVal );
                    } else {
                        yVal = ( float )Math.Ceiling( yVal );
                    }
                    if ( ( int )startPoint.X + i > 0 && ( int )startPoint.X + i < MAPDIM - 1 &&
                        ( int )yVal > 0 && ( int )yVal < MAPDIM - 1 ) {
                        // Floor keeps 0 so a corridor through a room leaves its floor as is; walls
                        // and room borders alike are opened as -1.
                        if ( levelMap[ ( int )startPoint.X + i, ( int )yVal ] != 0 ) {
                            levelMap[ ( int )startPoint.X + i, ( int )yVal ] = -1;
                        }
                        borderList.Add( new Vector2( ( int )startPoint.X + i, ( int )yVal ) );
                    }

                }
            } else {
                for ( int i = 0; i < ( int )( startPoint.X ) - endPoint.X; i++ ) {
                    float yVal = startPoint.Y - ( ( deltaY / deltaX ) * i );

                    if ( deltaY > 0 ) {
                        yVal = ( float )Math.Floor( yVal );
                    } else {
                        yVal = ( float )Math.Ceiling( yVal );
                    }

                    if ( ( int )startPoint.X - i > 0 && ( int )startPoint.X - i < MAPDIM - 1 &&
                        ( int )yVal > 0 && ( int )yVal < MAPDIM - 1 ) {
                        if ( levelMap[ ( int )startPoint.X - i, ( int )yVal ] != 0 ) {
                            levelMap[ ( int )startPoint.X - i, ( int )yVal ] = -1;
                        }
                        borderList.Add( new Vector2( ( int )startPoint.X - i, ( int )yVal ) );
                    }

                }
            }

            if ( startPoint.Y < endPoint.Y ) {
                for ( int i = 0; i < endPoint.Y - ( int )startPoint.Y; i++ ) {
                    float xVal = startPoint.X + ( ( deltaX / deltaY ) * i );

                    if ( deltaX > 0 ) {
                        xVal = ( float )Math.Floor( xVal );
                    } else {
                        xVal = ( float )Math.Ceiling( xVal );
                    }

                    if ( ( int )xVal > 0 && ( int )xVal < MAPDIM - 1 &&
                        ( int )startPoint.Y + i > 0 && ( int )startPoint.Y + i < MAPDIM - 1 ) {
                        if ( levelMap[ ( int )xVal, ( int )startPoint.Y + i ] != 0 ) {
                            levelMap[ ( int )xVal, ( int )startPoint.Y + i ] = -1;
                        }
                        borderList.Add( new Vector2( ( int )xVal, ( int )startPoint.Y + i ) );
                    }

                }
            } else {
                for ( int i = 0; i < ( int )( startPoint.Y ) - endPoint.Y; i++ ) {
                    float xVal = startPoint.X - ( ( deltaX / deltaY ) * i );

                    if ( deltaX > 0 ) {
                        xVal = ( float )Math.Floor( xVal );
                    } else {
                        xVal = ( float )Math.Ceiling( xVal );
                    }

                    if ( ( int )xVal > 0 && ( int )xVal < MAPDIM - 1 &&
                        ( int )startPoint.Y - i > 0 && ( int )startPoint.Y - i < MAPDIM - 1 ) {
                        if ( levelMap[ ( int )xVal, ( int )startPoint.Y - i ] != 0 ) {
                            levelMap[ ( int )xVal, ( int )startPoint.Y - i ] = -1;
                        }
                        borderList.Add( new Vector2( ( int )xVal, ( int )startPoint.Y - i ) );
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same placement as RoomFits. Template 1 cells are skipped; template 2 cells
        /// write the room index only over cells above 0, so corridor cells already carved across
        /// the border stay open and floor is never walled in; template 0 cells become floor only
        /// inside the interior 1..98. Border writes also accept row and column 0 and 99.
        /// </summary>
        void ApplyRoom( Vector2 pos, int[,] roomGeom, int index, List<Vector2> borderList ) {

            int dimX = roomGeom.GetLength( 0 );
            int dimY = roomGeom.GetLength( 1 );

            int left = ( int )Math.Round( ( pos.X - ( dimX / 2f ) ) );
            int top = ( int )Math.Round( ( pos.Y - ( dimY / 2f ) ) );

            for ( int i = left; i < left + dimX; i++ ) {
                for ( int j = top; j < top + dimY; j++ ) {
                    if ( roomGeom[ i - left, j - top ] != 1 ) {
                        if ( roomGeom[ i - left, j - top ] == 2 ) {
                            if ( i >= 0 && i <= MAPDIM - 1 && j >= 0 && j <= MAPDIM - 1 ) {
                                if ( levelMap[ i, j ] > 0 ) {
                                    levelMap[ i, j ] = index;
                                    borderList.Add( new Vector2( i, j ) );
                                }
                            }
                        }
                        else {
                            if ( i > 0 && i < MAPDIM - 1 && j > 0 && j < MAPDIM - 1 ) {
                                levelMap[ i, j ] = 0;
                            }
                        }
                    }
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Sums levelMap over the up to eight neighbours, clamped to the grid, so a corner cell has
        /// 3 neighbours and an edge cell 5. It is a wall count only while the grid holds just 0 and
        /// 1.
        /// </summary>
        private int NumWallsAround( int x, int y ) {
            int total = 0;

            for ( int i = Math.Max(0,x-1); i <= Math.Min(MAPDIM - 1,x+1); i++ ) {
                for ( int j = Math.Max(0,y-1); j <= Math.Min(MAPDIM - 1,y+1); j++ ) {

                    if( i == x && j == y ) { continue; }

                    total += levelMap[ i, j ];
                }
            }

            return total;
        }

        /// <summary>
        /// Takes quad coordinates, two per cell on each axis, and maps them to a cell by halving
        /// and flooring: quad (7, 4) is cell (3, 2), read as levelMap[2, 3], so the world column is
        /// levelMap's second index. Points outside the grid count as not full.
        /// </summary>
        public bool IsFull( float x, float y ) {

            x = ( float )Math.Floor( x / 2f );
            y = ( float )Math.Floor( y / 2f );
            
            if ( y < levelMap.GetLength( 0 ) && y >= 0 &&
                 x < levelMap.GetLength( 0 ) && x >= 0 && levelMap[ ( int )y, ( int )x ] > 0 ) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fullness test for floor quads, where "same kind" means open.
        /// </summary>
        public bool NotFull( float x, float y ) {
            return !IsFull( x, y );
        }

        /// <summary>
        /// Chooses the tile for one quad by testing neighbours with fullness, which is IsFull for a
        /// wall quad and NotFull for a floor quad. Patterns are tried in order and the first match
        /// wins: inner corners with one diagonal different, straight edges, then outer corners
        /// where two orthogonal neighbours differ, drawn at depth + 0.001. A floor quad matching
        /// nothing gets the plain tile; a wall quad matching nothing gets null.
        /// </summary>
        public RenderSprite GetWorldSprite( float x, float y ) {

            Fullness fullness = IsFull;

            string mapImgInnerKey = WALL_IMG_INNER;
            string mapImgOuterKey = WALL_IMG_OUTER;

            // Wall quads read the sheet as laid out; floor quads shift source rectangles by
            // CELL_SIZE and reverse the MAPDIM step through invert. For the edge tile below, walls
            // read x = 0 + 1 * 100 = 100, y = 0, and floors read x = 200 - 100 = 100, y = 200.
            int offset = 0;
            int invert = 1;
            float surfDepth = DepthConsts.WALL_DEPTH;

            if ( !IsFull( x, y ) ) {
                offset = CELL_SIZE;
                invert = -1;

                fullness = NotFull;

                mapImgInnerKey = FLOOR_IMG_INNER;
                mapImgOuterKey = FLOOR_IMG_OUTER;

                surfDepth = DepthConsts.FLOOR_DEPTH;
            }

            // Quads are 100 pixels, half a cell, so quad x = 3 is centred at 50 + 3 * 100 = 350.
            Vector2 quadCentre = new Vector2( 50 + x * CELL_SIZE / 2, 50 + y * CELL_SIZE / 2 );

            // Inner corner: both orthogonal neighbours match but the diagonal does not. Floor
            // quads take this tile from the inner sheet and wall quads from the outer one; the
            // outer-corner checks further down swap the sheets.
            if ( !fullness( x + 1, y + 1 ) && fullness( x, y + 1 ) && fullness( x + 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                        map_file + mapImgInnerKey, new Rectangle( 0, 0, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                        map_file + mapImgOuterKey, new Rectangle( 0, 0, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x, y + 1 ) && fullness( x + 1, y ) && fullness( x - 1, y ) ) {
                SpriteImage img = SpriteManager.GetImage(
                     map_file + mapImgOuterKey, new Rectangle( 0 + offset + invert * MAPDIM, 0 + offset, MAPDIM, MAPDIM ) );

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x - 1, y + 1 ) && fullness( x - 1, y ) && fullness( x, y + 1 ) ) {
                SpriteImage img;
                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                      map_file + mapImgInnerKey, new Rectangle( MAPDIM, 0, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                      map_file + mapImgOuterKey, new Rectangle( CELL_SIZE, 0, MAPDIM, MAPDIM ) );
                }
                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x + 1, y ) && fullness( x, y - 1 ) && fullness( x, y + 1 ) ) {
                SpriteImage img = SpriteManager.GetImage(
                      map_file + mapImgOuterKey, new Rectangle( 0 + offset, 0 + offset + invert * MAPDIM, MAPDIM, MAPDIM ) );

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x - 1, y ) && fullness( x, y - 1 ) && fullness( x, y + 1 ) ) {
                SpriteImage img = SpriteManager.GetImage(
                   map_file + mapImgOuterKey, new Rectangle( 0 + offset + invert * CELL_SIZE, 0 + offset + invert * MAPDIM, MAPDIM, MAPDIM ) );

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x + 1, y - 1 ) && fullness( x, y - 1 ) && fullness( x + 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                    map_file + mapImgInnerKey, new Rectangle( 0, MAPDIM, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                   map_file + mapImgOuterKey, new Rectangle( 0, CELL_SIZE, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x, y - 1 ) && fullness( x + 1, y ) && fullness( x - 1, y ) ) {
                SpriteImage img = SpriteManager.GetImage(
                      map_file + mapImgOuterKey, new Rectangle( 0 + offset + invert * MAPDIM, 0 + offset + invert * CELL_SIZE, MAPDIM, MAPDIM ) );

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x - 1, y - 1 ) && fullness( x, y - 1 ) && fullness( x - 1, y ) ) {
                SpriteImage img;
                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                     map_file + mapImgInnerKey, new Rectangle( MAPDIM, MAPDIM, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                     map_file + mapImgOuterKey, new Rectangle( CELL_SIZE, CELL_SIZE, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth );
            }

            if ( !fullness( x, y - 1 ) && !fullness( x - 1, y ) && fullness( x, y + 1 ) && fullness( x + 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                    map_file + mapImgOuterKey, new Rectangle( 0, 0, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                    map_file + mapImgInnerKey, new Rectangle( 0, 0, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth + .001f );

            }
            if ( !fullness( x, y - 1 ) && !fullness( x + 1, y ) && fullness( x, y + 1 ) && fullness( x - 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                    map_file + mapImgOuterKey, new Rectangle( CELL_SIZE, 0, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                    map_file + mapImgInnerKey, new Rectangle( 0 + invert * MAPDIM, 0, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth + .001f );

            }
            if ( !fullness( x, y + 1 ) && !fullness( x - 1, y ) && fullness( x, y - 1 ) && fullness( x + 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                    map_file + mapImgOuterKey, new Rectangle( 0, CELL_SIZE, MAPDIM, MAPDIM ) );
                }else {
                    img = SpriteManager.GetImage(
                    map_file + mapImgInnerKey, new Rectangle( 0, 0 + invert * MAPDIM, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth + .001f );
            }
            if ( !fullness( x, y + 1 ) && !fullness( x + 1, y ) && fullness( x, y - 1 ) && fullness( x - 1, y ) ) {
                SpriteImage img;

                if ( !IsFull( x, y ) ) {
                    img = SpriteManager.GetImage(
                   map_file + mapImgOuterKey, new Rectangle( CELL_SIZE, CELL_SIZE, MAPDIM, MAPDIM ) );
                }
                else {
                    img = SpriteManager.GetImage(
                   map_file + mapImgInnerKey, new Rectangle( 0 + invert * MAPDIM, 0 + invert * MAPDIM, MAPDIM, MAPDIM ) );
                }

                return new RenderSprite( img, quadCentre, surfDepth + .001f );
            }

            // Fallback: an open quad with no edge or corner gets the plain tile at (100, 100).
            if ( !IsFull( x, y ) ) {
                SpriteImage img = SpriteManager.GetImage(
                      map_file + mapImgOuterKey, new Rectangle( MAPDIM, MAPDIM, MAPDIM, MAPDIM ) );

                return new RenderSprite( img, quadCentre, surfDepth + .001f );
            }


            // A wall quad matching no pattern, such as one with walls all round, gets no sprite.
            return null;
        }

        /// <summary>
        /// Builds the four quad sprites of cell (x, y), quads 2x and 2x + 1 on each axis, keeps the
        /// non-null ones in m_spr, then adds the physics body. The list is created only when a
        /// sprite exists, so a wall cell with no visible quad keeps a null entry.
        /// </summary>
        public void AddWall( float x, float y ) {

            int xInd = ( int )x;
            int yInd = ( int )y;

            // j and k take 0 and 0.5, giving quad offsets 0 and 1 after doubling.
            for ( float j = 0; j < 1; j += .5f ) {
                for ( float k = 0; k < 1; k += .5f ) {
                    x = 2 * ( xInd + j );
                    y = 2 * ( yInd + k );

                    RenderSprite proposal = GetWorldSprite( x, y );

                    if ( proposal != null ) {
                        if ( m_spr[xInd, yInd] == null ) {
                            m_spr[xInd, yInd] = new List<RenderSprite>( );
                        }

                        m_spr[ xInd, yInd ].Add( proposal );

                    }
                }
            }

            CreatePhysicalWall( xInd, yInd );

        }

        /// <summary>
        /// Creates a static body over cell (x, y) in world pixels and stretches it 12 pixels into
        /// neighbouring walls so adjacent bodies overlap. Horizontal growth comes first; growth up
        /// or down is allowed only when there are no side walls or every side wall also has its
        /// diagonal neighbour in that direction. Example: walls left, right and above with both
        /// upper diagonals full give (200x - 12, 200y - 12, 224, 212).
        /// </summary>
        public void CreatePhysicalWall( int x, int y ) {

            int width = 0;
            int placedOffsetX = 0;

            // IsFull takes quad coordinates, so neighbour cells are passed doubled.
            if ( IsFull( 2 * ( x - 1 ), 2 * ( y ) ) ) {
                width += 12;
                placedOffsetX -= 12;
            }
            if ( IsFull( 2 * ( x + 1 ), 2 * ( y ) ) ) {
                width += 12;
            }

            int height = 0;
            int placedOffsetY = 0;


            if ( ( width == 0 ) ||
                ( placedOffsetX == -12 && width == 12 && IsFull( 2 * ( x - 1 ), 2 * ( y - 1 ) ) ) ||
                ( placedOffsetX == 0 && width == 12 && IsFull( 2 * ( x + 1 ), 2 * ( y - 1 ) ) ) ||
                ( width == 24 && IsFull( 2 * ( x - 1 ), 2 * ( y - 1 ) ) && IsFull( 2 * ( x + 1 ), 2 * ( y - 1 ) ) ) ) {

                if ( IsFull( 2 * ( x ), 2 * ( y - 1 ) ) ) {
                    height += 12;
                    placedOffsetY -= 12;
                }
            }
            if ( ( width == 0 ) ||
                ( placedOffsetX == -12 && width == 12 && IsFull( 2 * ( x - 1 ), 2 * ( y + 1 ) ) ) ||
                ( placedOffsetX == 0 && width == 12 && IsFull( 2 * ( x + 1 ), 2 * ( y + 1 ) ) ) ||
                ( width == 24 && IsFull( 2 * ( x - 1 ), 2 * ( y + 1 ) ) && IsFull( 2 * ( x + 1 ), 2 * ( y + 1 ) ) ) ) {

                if ( IsFull( 2 * ( x ), 2 * ( y + 1 ) ) ) {
                    height += 12;
                }
            }

            PhysicalRepresentation wall =
                PhysicsObjectManager.CreatePhysicalRepresentation(
                    new Rectangle( x * CELL_SIZE + placedOffsetX, y * CELL_SIZE + placedOffsetY, CELL_SIZE + width, CELL_SIZE + height ),
                    PhysicsObjectManager.WallCollisionGroup( ) );

            wall.Static = true;

            // Kept per cell so HandlePoint and RegisterPosition can switch the body on and off
            // later.
            levelMapPhysics[ x, y ] = wall;
        }


        /// <summary>
        /// Same quad loop as AddWall, but floor cells get no physics body, which IsOnClearGround
        /// relies on.
        /// </summary>
        public void AddFloor( float x, float y ) {

            int xInd = ( int )x;
            int yInd = ( int )y;

            for ( float j = 0; j < 1; j += .5f ) {
                for ( float k = 0; k < 1; k += .5f ) {
                    x = 2 * ( xInd + j );
                    y = 2 * ( yInd + k );

                    RenderSprite proposal = GetWorldSprite( x, y );

                    if ( proposal != null ) {
                        if ( m_spr[xInd, yInd] == null ) {
                            m_spr[xInd, yInd] = new List<RenderSprite>( );
                        }

                        m_spr[ xInd, yInd ].Add( proposal );
                    }
                }
            }


            // Spawn point in world pixels: cell (3,4) gives (700, 900). It is offset by half of
            // CELL_SIZE, so it lands on the cell centre.
            empties.Add( new Vector2( CELL_SIZE / 2 + CELL_SIZE * xInd, CELL_SIZE / 2 + CELL_SIZE * yInd ) );

        }

        /// <summary>
        /// Draws the backdrop, then only cells in a square around the camera; s is half the
        /// viewport diagonal in world pixels plus one cell. Example: 1280x720 at zoom 1 has a
        /// diagonal near 1468, so s is about 934; with the camera at x = 5000, xMin = floor(4533 /
        /// 200) = 22, xMax = 22 + 5 + 1 = 28, and columns 21 to 28 are drawn. Cells outside the
        /// grid or without sprites are skipped.
        /// </summary>
        public void Draw( TimeTracker gameTime ) {

            m_bg.Position = SceneRenderer.GetCameraPosition( );
            m_bg.Draw( gameTime);

            float s = SceneRenderer.GetViewportDim( ).Length( ) / SceneRenderer.GetCameraZoom( );

            s = s / 2 + CELL_SIZE;

            int xMin = ( int )Math.Floor( ( SceneRenderer.GetCameraPosition( ).X - s / 2 ) / CELL_SIZE );
            int yMin = ( int )Math.Floor( ( SceneRenderer.GetCameraPosition( ).Y - s / 2 ) / CELL_SIZE );

            int xMax = xMin + ( int )Math.Ceiling( s / CELL_SIZE ) + 1;
            int yMax = yMin + ( int )Math.Ceiling( s / CELL_SIZE ) + 1;

            for ( int i = xMin - 1; i < xMax + 1; i++ ) {
                for ( int j = yMin - 1; j < yMax + 1; j++ ) {

                    if ( !( i < 0 || j < 0 || i >= MAPDIM || j >= MAPDIM ) ) {
                        if ( m_spr[ i, j ] != null ) {
                            foreach ( RenderSprite spr in m_spr[i, j] ) {
                                spr.Draw( gameTime );
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws the 300-pixel minimap centred on the camera, places each player's marker and
        /// reveals fog around them, uploads the fog once after all players, then draws the start
        /// marker always, the exit marker only once its texel is revealed, and the fog layer last
        /// at the same size and place.
        /// </summary>
        public void DrawMinimap( TimeTracker gameTime, Player[] players ) {

            m_sprMap.SurfaceScale = new Vector2( 300, 300 );
            m_sprMap.Position = SceneRenderer.GetCameraPosition( );


            // Minimap pixels per texel: 300 / 100 = 3. A world position divided by CELL_SIZE gives
            // its cell, so a player at x = 4000 is drawn 60 px from the map's left edge.
            float ratio = m_sprMap.SurfaceScale.X / m_sprMap.Texture.Width;

            foreach ( Player p in players ) {

                // Markers are offset from the map's top-left corner, its centre minus half its
                // size.
                m_sprMapPlayerPoint[ p.GetControllerId( ) ].Position = ( m_sprMap.Position - m_sprMap.SurfaceScale / 2 ) + MAP_CELL_SCALE * ratio * p.Position / CELL_SIZE;
                m_sprMapPlayerPoint[ p.GetControllerId( ) ].SurfaceScale = new Vector2(10,10);
                m_sprMapPlayerPoint[ p.GetControllerId( ) ].Draw( gameTime );

                // Fog is revealed around the player's cell position in texel units.
                ClearFogArea( MAP_CELL_SCALE * p.Position / CELL_SIZE, MAP_CLEAR_RADIUS );

            }

            m_texFog.SetData<Color>( m_texFogColors );

            m_sprMapStart.Position = ( m_sprMap.Position - m_sprMap.SurfaceScale / 2 ) + MAP_CELL_SCALE * ratio * m_vStartPoint / CELL_SIZE;
            m_sprMapStart.Draw( gameTime );

            // Texel of the exit cell: the exit is a cell centre, so subtracting half a cell gives
            // its corner; (700, 900) gives 4 * 100 + 3 = 403.
            Color exitFogColor = m_texFogColors[
                ( ( int )( m_vEndPoint.Y - CELL_SIZE / 2 ) / CELL_SIZE ) * MAPDIM + ( int )( ( m_vEndPoint.X - CELL_SIZE / 2 ) / CELL_SIZE ) ];

            Color exitMapColor = m_texColors[
                ( ( int )( m_vEndPoint.Y - CELL_SIZE / 2 ) / CELL_SIZE ) * MAPDIM + ( int )( ( m_vEndPoint.X - CELL_SIZE / 2 ) / CELL_SIZE ) ];

            // ClearFogArea copies the map colour into the fog array when it reveals a texel, so
            // equality means the exit has been seen.
            if ( exitFogColor == exitMapColor ) {

                m_sprMapEnd.Position = ( m_sprMap.Position - m_sprMap.SurfaceScale / 2 ) + MAP_CELL_SCALE * ratio * m_vEndPoint / CELL_SIZE;
                m_sprMapEnd.Draw( gameTime );
            }

            // The fog layer takes the map's size and position so its texels line up with the
            // map's.
            m_sprFog.SurfaceScale = m_sprMap.SurfaceScale;

            m_sprFog.Position = SceneRenderer.GetCameraPosition( );
            m_sprFog.Draw( gameTime );


        }

        /// <summary>
        /// Reveals the texels from -radius to radius - 1 around pos, in cell units, by copying map
        /// colours into the fog array. On the outer ring a floor texel (red 255) not yet revealed
        /// is painted aqua instead, marking the edge of explored floor until a later call reveals
        /// it from inside. Example: pos (20.4, 10.7), radius 4 covers x 16 to 23 and y 6 to 13.
        /// Nothing happens unless both coordinates are above 0.
        /// </summary>
        public void ClearFogArea( Vector2 pos, int radius ) {
            if ( pos.X > 0 && pos.Y > 0 ) {
                for ( int i = -radius; i < radius; i++ ) {
                    for ( int j = -radius; j < radius; j++ ) {

                        int xx = j + ( int )pos.X;
                        int yy = i + ( int )pos.Y;

                        int ind = yy * MAPDIM + xx;

                        if ( xx >= 0 && xx < MAPDIM && yy >= 0 && yy < MAPDIM ) {
                            if ( ( i < -radius + 1 || i > radius - 1 - 1 || j < -radius + 1 || j > radius - 1 - 1 ) && m_texFogColors[ind] != m_texColors[ind] && m_texColors[ind].R >= 255) {
                                m_texFogColors[ ind ] = Color.Aqua;
                            }else {
                                // Inner texels, and ring texels that are already revealed or are
                                // not floor, take the map colour.
                                m_texFogColors[ ind ] = m_texColors[ ind ];
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Keeps each cell's window count current. Each player's window is 15 cells square,
        /// starting 7 cells left of and above the player's cell; it is compared with the window at
        /// LastPosition, the column strip and row strip that were left are decremented, the strips
        /// entered are incremented, and HandlePoint runs on each touched cell. Arrays are sized to
        /// the players on the first call.
        /// </summary>
        public void Update( TimeTracker gameTime, Player[] players ) {

            // ceil(3.2 * 2) = 7, times 2 gives 14; a window runs from start to start + 14, 15
            // cells.
            int distCheck = ( int )Math.Ceiling( 3.2 * 2 ) * 2;

            if ( startX == null ) {
                startX = new int[ players.Length ];
                startY = new int[ players.Length ];
                lastStartX = new int[ players.Length ];
                lastStartY = new int[ players.Length ];
            }

            int c = 0;

            foreach ( Player p in players ) {

                startX[ c ] = ( ( int )Math.Floor( p.Position.X / CELL_SIZE ) ) - ( distCheck/2 );
                startY[ c ] = ( ( int )Math.Floor( p.Position.Y / CELL_SIZE ) ) - ( distCheck/2 );
                
                lastStartX[ c ] = ( ( int )Math.Floor( p.LastPosition.X / CELL_SIZE ) ) - ( distCheck/2 );
                lastStartY[ c ] = ( ( int )Math.Floor( p.LastPosition.Y / CELL_SIZE ) ) - ( distCheck/2 );

                    c++;
            }
            for ( int h = 0; h < c; h++ ) { 

                int displayMinX = -1;
                int displayMinY = -1;

                int displayMaxX = -1;
                int displayMaxY = -1;

                int deltaX = startX[ h ] - lastStartX[ h ];
                int deltaY = startY[ h ] - lastStartY[ h ];

                // Old column strip: moving right from lastStartX 10 to 12 leaves columns 10 and
                // 11; moving left from 10 to 8 leaves columns 10 + 14 - 2 + 1 = 23 and 24. With no
                // horizontal move the range is -1 to -1, which clamps to empty.
                if ( startX[ h ] > lastStartX[ h ] ) {
                    displayMinX = lastStartX[ h ];
                }
                else if ( startX[ h ] < lastStartX[ h ] ) {
                    displayMinX = lastStartX[ h ] + ( distCheck ) + ( deltaX +1);
                }

                displayMaxX = displayMinX + Math.Abs( deltaX );

                displayMinY = lastStartY[ h ];
                displayMaxY = lastStartY[ h ] + ( distCheck ) + 1;

                // A jump of 14 or more cells leaves no overlap, so the whole old window is
                // released.
                if ( Math.Abs( deltaX ) >= ( distCheck ) || Math.Abs( deltaY ) >= ( distCheck ) ) {
                    displayMinX = lastStartX[ h ];
                    displayMinY = lastStartY[ h ];

                    displayMaxX = displayMinX + ( distCheck ) + 1;
                    displayMaxY = displayMinY + ( distCheck ) + 1;
                }

                // When the old window starts left of column 0 this first pass is skipped entirely.
                if ( lastStartX[ h ] < 0 ) {
                    displayMinX = 0;
                    displayMinY = 0;
                    displayMaxX = 0;
                    displayMaxY = 0;

                }

                // Clamped to 0..MAPDIM so loops stay inside the grid; an empty or inverted range
                // runs no iterations.
                displayMinX = Math.Min( Math.Max( 0, displayMinX ), MAPDIM );
                displayMinY = Math.Min( Math.Max( 0, displayMinY ), MAPDIM );
                displayMaxX = Math.Min( Math.Max( 0, displayMaxX ), MAPDIM );
                displayMaxY = Math.Min( Math.Max( 0, displayMaxY ), MAPDIM );


                for ( int i = displayMinX; i < displayMaxX; i++ ) {
                    for ( int j = displayMinY; j < displayMaxY; j++ ) {
                        
                        m_enabledMap[ i, j ]--;
                        HandlePoint( i, j );
                    }
                }

                // Old row strip, over the old columns narrowed by deltaX to those still shared
                // with the new window, so the corner released in the first pass is not released
                // twice.
                displayMinX = lastStartX[ h ];
                displayMaxX = lastStartX[ h ] + ( distCheck ) + 1;

                if ( deltaX > 0 ) {
                    displayMinX += deltaX;
                }
                else {
                    displayMaxX += deltaX;
                }
                displayMinY = -1;

                if ( startY[ h ] > lastStartY[ h ] ) {
                    displayMinY = lastStartY[ h ];
                }
                else if ( startY[ h ] < lastStartY[ h ] ) {
                    displayMinY = lastStartY[ h ] + ( distCheck ) + ( deltaY + 1 );
                }

                displayMaxY = displayMinY + Math.Abs( deltaY );

                // After a large jump the first pass has already released everything.
                if ( Math.Abs( deltaX ) >= ( distCheck ) || Math.Abs( deltaY ) >= ( distCheck ) ) {
                    displayMinX = 0;
                    displayMinY = 0;
                    displayMaxX = 0;
                    displayMaxY = 0;
                }

                displayMinX = Math.Min( Math.Max( 0, displayMinX ), MAPDIM );
                displayMinY = Math.Min( Math.Max( 0, displayMinY ), MAPDIM );
                displayMaxX = Math.Min( Math.Max( 0, displayMaxX ), MAPDIM );
                displayMaxY = Math.Min( Math.Max( 0, displayMaxY ), MAPDIM );

                for ( int i = displayMinX; i < displayMaxX; i++ ) {
                    for ( int j = displayMinY; j < displayMaxY; j++ ) {

                        m_enabledMap[ i, j ]--;
                        HandlePoint( i, j );
                    }
                }

                displayMinX = -1;
                displayMinY = -1;

                displayMaxX = -1;
                displayMaxY = -1;

                // New column strip: moving right from 10 to 12 enters columns 12 + 14 - 1 = 25 and
                // 26; moving left enters columns startX to startX + |deltaX| - 1.
                if ( startX[ h ] > lastStartX[ h ] ) {
                    displayMinX = startX[ h ] + ( distCheck ) - ( deltaX - 1 );
                }
                else if ( startX[ h ] < lastStartX[ h ] ) {
                    displayMinX = startX[ h ];
                }

                displayMaxX = displayMinX + Math.Abs( deltaX );
                displayMinY = startY[ h ];
                displayMaxY = startY[ h ] + ( distCheck ) + 1;

                // A large jump takes the whole new window at once.
                if ( Math.Abs( deltaX ) >= ( distCheck ) || Math.Abs( deltaY ) >= ( distCheck ) ) {
                    displayMinX = startX[ h ];
                    displayMinY = startY[ h ];

                    displayMaxX = displayMinX + ( distCheck ) + 1;
                    displayMaxY = displayMinY + ( distCheck ) + 1;

                }

                displayMinX = Math.Min( Math.Max( 0, displayMinX ), MAPDIM );
                displayMinY = Math.Min( Math.Max( 0, displayMinY ), MAPDIM );
                displayMaxX = Math.Min( Math.Max( 0, displayMaxX ), MAPDIM );
                displayMaxY = Math.Min( Math.Max( 0, displayMaxY ), MAPDIM );
                
                for ( int i = displayMinX; i < displayMaxX; i++ ) {
                    for ( int j = displayMinY; j < displayMaxY; j++ ) {
                        m_enabledMap[ i, j ]++;

                        HandlePoint( i, j );
                    }
                }

                // New row strip, over the new columns narrowed by deltaX to those shared with the
                // old window, so the corner entered in the third pass is not counted twice.
                displayMinX = startX[ h ];
                displayMaxX = startX[ h ] + ( distCheck ) + 1;

                if ( deltaX < 0 ) {
                    displayMinX -= deltaX;
                }
                else {
                    displayMaxX -= deltaX;
                }
                displayMinY = -1;

                if ( startY[ h ] > lastStartY[ h ] ) {
                    displayMinY = startY[ h ] + ( distCheck ) - ( deltaY - 1 );
                }
                else if ( startY[ h ] < lastStartY[ h ] ) {
                    displayMinY = startY[ h ];
                }


                displayMaxY = displayMinY + Math.Abs( deltaY );

                if ( Math.Abs( deltaX ) >= ( distCheck ) || Math.Abs( deltaY ) >= ( distCheck ) ) {
                    displayMinX = 0;
                    displayMinY = 0;
                    displayMaxX = 0;
                    displayMaxY = 0;
                }

                displayMinX = Math.Min( Math.Max( 0, displayMinX ), MAPDIM );
                displayMinY = Math.Min( Math.Max( 0, displayMinY ), MAPDIM );
                displayMaxX = Math.Min( Math.Max( 0, displayMaxX ), MAPDIM );
                displayMaxY = Math.Min( Math.Max( 0, displayMaxY ), MAPDIM );

                for ( int i = displayMinX; i < displayMaxX; i++ ) {
                    for ( int j = displayMinY; j < displayMaxY; j++ ) {

                        m_enabledMap[ i, j ]++;
                        HandlePoint( i, j );
                    }
                }
            }
        }

        /// <summary>
        /// Cells without sprites have any positive count reset to 0. For a cell with a body,
        /// ProjectileEnabled follows a count above 0, and Enabled follows a non-zero count when
        /// PhysicsObjectManager.UpdateByPlayerMode is set and is switched off otherwise.
        /// </summary>
        private void HandlePoint( int x, int y ) {
            if ( m_spr[ x, y ] == null ) {
                if ( m_enabledMap[ x, y ] > 0 ) {
                    m_enabledMap[ x, y ] = 0;
                }
            }

            if ( levelMapPhysics[ x, y ] != null ) {

                if ( PhysicsObjectManager.UpdateByPlayerMode ) {
                    levelMapPhysics[ x, y ].Enabled = m_enabledMap[ x, y ] != 0;
                } else {
                    levelMapPhysics[ x, y ].Enabled = false;
                }

                levelMapPhysics[ x, y ].ProjectileEnabled = m_enabledMap[ x, y ] > 0;
            } 
        }

        /// <summary>
        /// Turns on collision for bodies in the 3 by 3 cells around a world position, clipped to
        /// the grid. Only Enabled is set; counts and ProjectileEnabled are left alone, so a later
        /// HandlePoint on those cells can switch them off again.
        /// </summary>
        public void RegisterPosition( Vector2 v ) {
            int x = ( int )( Math.Floor( v.X / CELL_SIZE ) ) - 1;
            int y = ( int )( Math.Floor( v.Y / CELL_SIZE ) ) - 1;

            for ( int i = x; i <= x + 2; i++ ) {
                for ( int j = y; j <= y + 2; j++ ) {
                    if ( i >= 0 && i < MAPDIM && j >= 0 && j < MAPDIM && levelMapPhysics[ i, j ] != null ) {
                        
                        levelMapPhysics[ i, j ].Enabled = true;
                    }
                }
            }

        }

        /// <summary>
        /// Removes and returns a random remaining floor centre; when the pool is empty it returns
        /// (-1000, -1000), which lies outside IsInMapRange.
        /// </summary>
        public Vector2 PullEmpty( ) {
            
            int id = ( int )SceneRenderer.GetRand( 0, empties.Count( ) );

            if ( empties.Count > 0 ) {
                Vector2 pos = empties[ id ];

                empties.RemoveAt( id );

                return pos;
            }

            return new Vector2( -1000, -1000 );

        }

        /// <summary>
        /// Returns the stored start without consuming anything, so every call gives the same point.
        /// </summary>
        public Vector2 PullStartPos( ) {
            return m_vStartPoint;
        }

        /// <summary>
        /// True inside the exit cell: a 200-pixel square centred on the exit, edges included.
        /// </summary>
        public bool IsOnExit( Vector2 pos ) {
            return ( pos.X >= m_vEndPoint.X - CELL_SIZE / 2 && pos.X <= m_vEndPoint.X + CELL_SIZE / 2 &&
                    pos.Y >= m_vEndPoint.Y - CELL_SIZE / 2 && pos.Y <= m_vEndPoint.Y + CELL_SIZE / 2 );
        }

        /// <summary>
        /// Takes cell indices, not pixels, and has no bounds check, so pos must lie in 0..99 on
        /// both axes. Reads the shared static grid of the most recently built map.
        /// </summary>
        public static bool IsInEnabledRange( Vector2 pos ) {
            return m_enabledMap[ ( int )pos.X, ( int )pos.Y ] > 0;
        }
    }
}
