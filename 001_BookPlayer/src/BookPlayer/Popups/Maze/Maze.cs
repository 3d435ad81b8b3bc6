/*
 * Builds and runs a grid maze popup. Create attaches every scene node that has a maze component to
 * this maze and builds an A* grid of columns × rows nodes, whose walkability is asked of a
 * MazeComponent. It also hands out cell maps and spawn and win points from the objects table. Cell
 * indices are row-major: index = row × columns + column. Update turns the pointer position into a
 * cell and drives the first hero found. Win marks the maze as won and completes any
 * MazeOnCompleteAction in the scene, falling back to the onComplete callback when there is none.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BookPlayer.Components;
using Pathfinding;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Popups.Maze
{
    public class Maze : MonoBehaviour
    {
        public Player player;
        public RawImage image;
        public SpatialAStar<AStarNode, MazeComponent> astar;

        /// <summary>
        /// Scales a 1024×768 reference layout to 38.912 × 29.184 world units, centred on the
        /// origin.
        /// </summary>
        private const float SCALE = 0.038f;

        [NonSerialized] public Scene scene;

        [NonSerialized] public int columns;
        [NonSerialized] public int rows;
        [NonSerialized] public List<MazeComponent> entities;
        [NonSerialized] public bool won;

        [NonSerialized] public MazeComponent heroComponent;

        private Action onComplete;

        public void Win()
        {
            won = true;

            var actionFound = false;
            scene.allSceneActions.ForEach(e =>
            {
                if (e is Actions.MazeOnCompleteAction)
                {
                    e.Complete();
                    actionFound = true;
                }
            });
            
            // The callback runs only when no MazeOnCompleteAction in the scene was completed.
            if (!actionFound && onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Returns the centre of a cell. Example: with columns=8, a cell is 4.864 wide, and column
        /// 0 maps to 0.5 × 4.864 − 19.456 = −17.024.
        /// </summary>
        public Vector3 MazeToWorldPosition(float column, float row)
        {
            return new Vector3(
                (column + 0.5f) * (1024 * SCALE) / columns - (1024 * SCALE * 0.5f),
                (row + 0.5f) * (768 * SCALE) / rows - (768 * SCALE * 0.5f)
            );
        }

        /// <summary>
        /// This is the inverse of MazeToWorldPosition without the 0.5 offset, so a cell centre maps
        /// to n+0.5 and the integer part is the cell.
        /// </summary>
        public Vector2 WorldToMazePosition(Vector3 position)
        {
            var column = (position.x + (1024 * SCALE * 0.5f)) / (1024 * SCALE / columns);
            var row = (position.y + (768 * SCALE * 0.5f)) / (768 * SCALE / rows);
            return new Vector2(column, row);
        }

        public void Create(
            Scene scene, 
            Texture2D image, 
            int columns,
            int rows, 
            Hashtable objects, 
            bool joystickControl, 
            Action onComplete
        )
        {
            won = false;

            this.scene = scene;
            this.image.texture = image;
            this.image.gameObject.SetActive(image != null);
            this.onComplete = onComplete;
            this.columns = columns;
            this.rows = rows;

            heroComponent = null;

            // One A* node per cell, indexed [column, row].
            var nodes = new AStarNode[columns, rows];
            for (var i = 0; i < columns; ++i)
            {
                for (var j = 0; j < rows; ++j)
                {
                    nodes[i, j] = new AStarNode
                    {
                        column = i, row = j
                    };
                }
            }
            astar = new SpatialAStar<AStarNode, MazeComponent>(nodes);

            var heroes = new List<MazeComponent>();
            var trails = new List<MazeComponent>();

            entities = new List<MazeComponent>();
            var children = scene.ChildrenEnumerator();
            while (children.MoveNext())
            {
                var node = children.Current as Node;
                if (node == null || node.mazeComponent == null)
                {
                    continue;
                }

                node.mazeComponent.maze = this;
                node.mazeComponent.joystickControl = joystickControl;

                entities.Add(node.mazeComponent);

                if (node.mazeComponent.type == MazeComponent.Type.Hero)
                {
                    heroes.Add(node.mazeComponent);

                    // Only the first hero becomes heroComponent and receives input. Any other
                    // heroes still get maps and points below.
                    if (heroComponent == null)
                    {
                        heroComponent = node.mazeComponent;
                    }
                }

                if (node.mazeComponent.type == MazeComponent.Type.Trail)
                {
                    trails.Add(node.mazeComponent);
                }
            }

            foreach (DictionaryEntry entry in objects)
            {
                // Only entries whose value is an int[] of cell indices are used. Example: with
                // columns=10, index 23 is column 3, row 2.
                if (!(entry.Value is int[]))
                {
                    continue;
                }
                var map = new bool[columns * rows];
                var mapList = (int[]) entry.Value;
                var points = new KeyValuePair<int, int>[mapList.Length];
                for (var i = 0; i < mapList.Length; ++i)
                {
                    var value = mapList[i];
                    map[value] = true;
                    points[i] = new KeyValuePair<int, int>(value % columns, value / columns);
                }

                // An int key is a project reference to a node. Hero nodes are skipped, and trail
                // nodes receive only spawn points from such an entry.
                if (entry.Key is int)
                {
                    var node = player.project.references[(int)entry.Key] as Node;
                    if (node == null || node.mazeComponent == null || node.mazeComponent.type == MazeComponent.Type.Hero)
                    {
                        continue;
                    }
                    node.mazeComponent.maze = this;
                    if (node.mazeComponent.type != MazeComponent.Type.Trail)
                    {
                        node.mazeComponent.map = map;
                    }
                    node.mazeComponent.spawnPoints = points;
                }
                else
                {
                    var id = (string) entry.Key;
                    // The string keys give heroes and trails their walkable map ("way") and give
                    // heroes their spawn cells ("in") and win cells ("out").
                    if (id == "way")
                    {
                        heroes.ForEach(h => h.map = map);
                        trails.ForEach(t => t.map = map);
                    }
                    else if (id == "in")
                    {
                        heroes.ForEach(h => h.spawnPoints = points);
                    }
                    else if (id == "out")
                    {
                        heroes.ForEach(h => h.winPoints = points);
                    }
                }
            }
        }

        public class AStarNode : IPathNode<MazeComponent>
        {
            public int column;
            public int row;

            /// <summary>
            /// Returns 1 for an open cell and 0 for a blocked one, as seen by the given component.
            /// </summary>
            public float IsWalkable(MazeComponent mazeComponent)
            {
                return mazeComponent.IsCellEmpty(column, row) ? 1 : 0;
            }

            public bool CanPassDiagonally(MazeComponent mazeComponent)
            {
                return false;
            }
        }

        // Update is called once per frame
        private void Update()
        {
            if (heroComponent == null)
            {
                return;
            }

            if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0))
            {
                var position = WorldToMazePosition(scene.sceneCamera.renderCamera.ScreenToWorldPoint(Input.mousePosition));

                // The cast truncates the position to a cell. If that cell is blocked, it tries
                // half a cell right, left, up and then down, and keeps the first open one. If none
                // is open, the blocked cell is passed on unchanged.
                int x = (int) position.x, y = (int) position.y;
                if (!heroComponent.IsCellEmpty(x, y))
                {
                    if (heroComponent.IsCellEmpty((int) (position.x + 0.5f), y))
                    {
                        x = (int) (position.x + 0.5f);
                    }
                    else if (heroComponent.IsCellEmpty((int) (position.x - 0.5f), y))
                    {
                        x = (int) (position.x - 0.5f);
                    }
                    else if (heroComponent.IsCellEmpty(x, (int) (position.y + 0.5f)))
                    {
                        y = (int) (position.y + 0.5f);
                    }
                    else if (heroComponent.IsCellEmpty(x, (int) (position.y - 0.5f)))
                    {
                        y = (int) (position.y - 0.5f);
                    }
                }

                // The last argument is true only on the frame the button went down.
                heroComponent.MoveHeroTo(x, y, Input.GetMouseButtonDown(0));
            }
            else
            {
                // With no button held, the hero is told the finger was lifted.
                heroComponent.MoveHeroFingerUp();
            }
        }
    }
}
