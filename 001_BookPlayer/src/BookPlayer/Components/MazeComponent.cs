/*
 * Moves a single maze entity (hero, enemy, trail, wall piece or solve target) over a cell grid and
 * reports its contacts to the scene's maze actions. Update runs one movement routine per type.
 * Each routine steps the entity through Move, which checks walls in the shared map and other
 * entities in maze.entities, and through MoveAlignPosition, which brings it back onto half-cell
 * marks. Only integer cells are decision points. There the hero follows a pointer target (an A*
 * path, or direct steering or a virtual joystick), the trail chases the hero, and the enemy picks
 * a random open direction. Spawn must run (through OnEnable) before anything moves, because it
 * places the entity and creates clones for extra spawn points.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BookPlayer;
using BookPlayer.Actions;
using BookPlayer.Popups.Maze;
using UnityEngine;
using UnityEngine.UI;

namespace BookPlayer.Components {

    /// <summary>
    /// Grid positions are floats in cell units, with row growing upward: Up adds to row and Down
    /// subtracts from it. An entity is on a cell only when both column and row are whole numbers.
    /// </summary>
    public class MazeComponent : BaseComponent {

        /// <summary>
        /// Kind of entity, set from the "type" string in Initialize. It decides which update
        /// routine runs and how other entities treat this one in collision checks.
        /// </summary>
        public enum Type {
            None,
            Collision,
            Solve,
            Hero,
            Enemy,
            Trail
        }

        public enum Direction {
            None,
            Up,
            Down,
            Left,
            Right
        }

        /// <summary>
        /// Owning maze; it gives the grid size, the shared entity list, the A* search and the win
        /// state.
        /// </summary>
        public Maze maze;
        public Type type;
        /// <summary>
        /// Trigger entities are passed over by IsWalkable, so they never block movement, but they
        /// still take part in overlap checks.
        /// </summary>
        public bool trigger;
        /// <summary>
        /// Set on copies made in Spawn for extra spawn points. Collision flags and action targets
        /// are read from this source entity instead of the copy.
        /// </summary>
        public MazeComponent cloneOf;

        /// <summary>
        /// Walkability grid stored row-major at index column + row * maze.columns, where true means
        /// the cell is empty. It is marked NonSerialized, so Spawn hands it to copies by hand after
        /// Instantiate.
        /// </summary>
        [System.NonSerialized]
        public bool[] map;
        /// <summary>
        /// Candidate start cells as (column, row) pairs. Hero, enemy and trail pick one at random;
        /// collision and solve entities occupy every one of them.
        /// </summary>
        public KeyValuePair<int, int>[] spawnPoints;
        /// <summary>
        /// Cells that win the maze when the hero comes within 0.75 of one on both axes.
        /// </summary>
        public KeyValuePair<int, int>[] winPoints;

        /// <summary>
        /// Current fractional grid position. It changes only through SetPosition, which keeps the
        /// transform in sync.
        /// </summary>
        private float column;
        private float row;

        /// <summary>
        /// Last chosen direction. Move and MoveAlignPosition keep using it between frames while the
        /// entity sits between cells.
        /// </summary>
        private Direction moveDirection = Direction.None;
        /// <summary>
        /// Entities the hero overlaps right now, so each contact fires "In" once and "Out" once.
        /// The list is created lazily in CheckHeroCollisions.
        /// </summary>
        private List<MazeComponent> activeCollisions;
        
        /// <summary>
        /// When false, other entities ignore this one in IsWalkable and in the collision checks.
        /// Clones read the flag from their source.
        /// </summary>
        public bool mazeCollisionEnabled = true;
        
        /// <summary>
        /// Cells per second. OnEnable halves it for enemies and scales it by maze size.
        /// </summary>
        private float speed = 6f;
        /// <summary>
        /// Hero target cell. The value -1 means no target, and HeroMovementUpdate does nothing
        /// while the column is negative.
        /// </summary>
        private float targetHeroColumn = -1f;
        private float targetHeroRow = -1f;
        /// <summary>
        /// True while the pointer is held. Joystick movement and direct steering both need it; the
        /// A* path does not.
        /// </summary>
        private bool fingerDown = false;
        /// <summary>
        /// Chosen on each press. It is false when the press lands within one cell of the hero,
        /// which gives direct dragging instead of the joystick.
        /// </summary>
        private bool useJoystick = false;
        public bool joystickControl = true;
        /// <summary>
        /// Anchor point of the virtual joystick, -1 when unset. It moves to the current pointer
        /// cell each time a new joystick direction is taken.
        /// </summary>
        private float joystickPressColumn = -1f;
        private float joystickPressRow = -1f;
        /// <summary>
        /// Last accepted joystick offset, in pointer cells. It is reused while the pointer moves
        /// less than the dead zone.
        /// </summary>
        private float joystickDeltaX;
        private float joystickDeltaY;

        /// <summary>
        /// Scale captured the first time the hero is picked up. Vector3.zero means not captured
        /// yet, and no scale tween runs in that case.
        /// </summary>
        private Vector3 defaultScale = Vector3.zero;

        /// <summary>
        /// Scratch list of open directions, reused by EnemyMovementUpdate at each cell to avoid
        /// allocating.
        /// </summary>
        private List<Direction> enemyMoveDirections;

        /// <summary>
        /// Maps the "type" string to Type. Unknown or missing values give Type.None, which no
        /// update routine handles.
        /// </summary>
        public override void Initialize (Hashtable data) {
            base.Initialize (data);
            switch (data.Get<string> ("type")) {
                case "collision":
                    this.type = Type.Collision;
                    break;
                case "solve":
                    this.type = Type.Solve;
                    break;
                case "hero":
                    this.type = Type.Hero;
                    break;
                case "enemy":
                    this.type = Type.Enemy;
                    break;
                case "trail":
                    this.type = Type.Trail;
                    break;
                default:
                    this.type = Type.None;
                    break;
            }
            this.trigger = data.Get<bool>("is_trigger", false);
        }

        /// <summary>
        /// Returns the entity to its idle state: no direction, collision on, scale not captured,
        /// base speed and no hero target. The object is shown again only when a map has been
        /// assigned.
        /// </summary>
        public override void Reset () {
            base.Reset ();
            this.moveDirection = Direction.None;
            this.mazeCollisionEnabled = true;
            this.defaultScale = Vector3.zero;
            if (this.map != null) {
                this.gameObject.SetActive (true);
            }
            this.speed = 6f;
            if (this.type == Type.Enemy) {
                this.speed *= 0.5f;
            }
            MoveHeroTo (-1, -1);
        }

        /// <summary>
        /// False for any cell outside the grid or when there is no map, so edges act as walls. For
        /// example, (-1, 0) and (maze.columns, 0) are both blocked.
        /// </summary>
        public bool IsCellEmpty (int column, int row) {
            if (this.map == null || column < 0 || column >= this.maze.columns || row < 0 || row >= this.maze.rows) return false;
            return this.map[column + row * this.maze.columns];
        }

        /// <summary>
        /// Tests only other entities, not the map walls. An entity blocks this one when it lies
        /// less than one cell away on both axes and on the side being moved toward. Entities behind
        /// or beside do not block, so overlapping entities can still move apart.
        /// </summary>
        private bool IsWalkable(float column, float row, Direction direction){
            if (this.map == null) return false;
            foreach (MazeComponent component in this.maze.entities) {
                // Skips self, triggers and entities with collision off (clones use their source's
                // flag).
                if (component == this || component.trigger || !(component.cloneOf == null ? component.mazeCollisionEnabled : component.cloneOf.mazeCollisionEnabled)) continue;
                // Solve targets never block. Heroes pass through trails and through other heroes.
                if (this.type == Type.Hero && component.type == Type.Trail ||
                    component.type == Type.Solve ||
                    (component.type == Type.Hero && this.type == Type.Hero)) continue;

                float deltaColumn = component.column - column;
                float deltaRow = component.row - row;

                // Example: this entity is at (5, 3) moving Right and another sits at (5.6, 3.2).
                // Both gaps are under 1, and deltaColumn 0.6 > 0, so the move is refused. Moving
                // Left the same entity would not block.
                if (Mathf.Abs(deltaColumn) < 1f && Mathf.Abs(deltaRow) < 1f) {
                    if ((deltaColumn < 0f && direction == Direction.Left) ||
                        (deltaColumn > 0f && direction == Direction.Right) ||
                        (deltaRow < 0f && direction == Direction.Down) ||
                        (deltaRow > 0f && direction == Direction.Up)) {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Each time the object becomes active, speed is rebuilt and the entity respawns. In a
        /// 64x48 maze the hero gets 6 * 64 / 32 = 12 cells per second and an enemy gets 6.
        /// </summary>
        private void OnEnable(){
            this.moveDirection = Direction.None;
            this.speed = 6f;
            if (this.type == Type.Enemy) {
                this.speed *= 0.5f;
            }
            this.speed *= Mathf.Max(this.maze.columns, this.maze.rows) / 32f;
            this.Spawn();
        }

        /// <summary>
        /// Stops running tweens. Clones are destroyed, so the next Spawn makes fresh ones. The
        /// original goes back to its captured scale.
        /// </summary>
        private void OnDisable(){
            Tween.Stop (this);
            if (this.cloneOf != null) {
                Destroy(this.gameObject);
            } else if (this.defaultScale != Vector3.zero) {
                this.transform.localScale = this.defaultScale;
            }
        }

        /// <summary>
        /// The only writer of column and row, so the grid position and the transform stay in step.
        /// </summary>
        private void SetPosition(float column, float row){
            this.column = column;
            this.row = row;
            this.transform.localPosition = this.maze.MazeToWorldPosition(column, row);
        }

        /// <summary>
        /// Needs both a map and at least one spawn point, and does nothing otherwise. The
        /// enemy-contact code also calls it to send heroes and trails back to the start.
        /// </summary>
        private void Spawn(){
            if (this.map == null || this.spawnPoints == null || this.spawnPoints.Length == 0) return;
            this.gameObject.SetActive(true);
            // Movers start at a random spawn point and drop any pointer target and held-finger
            // state.
            if (this.type == Type.Hero || this.type == Type.Enemy || this.type == Type.Trail) {
                KeyValuePair<int, int> spawnPoint = this.spawnPoints[Random.Range(0, this.spawnPoints.Length)];
                this.SetPosition (spawnPoint.Key, spawnPoint.Value);
                this.MoveHeroTo(-1, -1);
                this.MoveHeroFingerUp();
            }
            // Static pieces take the first point themselves and make one clone per remaining
            // point. Each clone is added to maze.entities so collisions and actions see it; three
            // points give the original plus two clones.
            if (this.type == Type.Collision || this.type == Type.Solve) {
                KeyValuePair<int, int> spawnPoint = this.spawnPoints[0];
                this.SetPosition (spawnPoint.Key, spawnPoint.Value);
                for (int i=1; i < this.spawnPoints.Length; i++) {
                    spawnPoint = this.spawnPoints[i];
                    GameObject instance = Instantiate(this.gameObject);
                    instance.transform.SetParent(this.transform.parent);
                    
                    MazeComponent component = instance.GetComponent<MazeComponent>();
                    
                    // Set after Instantiate, because map is not serialized and so is not carried
                    // over to the copy.
                    component.map = this.map;
                    component.cloneOf = this;
                    
                    component.SetPosition (spawnPoint.Key, spawnPoint.Value);
                    this.maze.entities.Add (component);
                }
            }
        }

        /// <summary>
        /// Splits the frame time, clamped to 0..1 seconds, into steps of at most 0.02 s, so a fast
        /// entity cannot skip past a wall check in one long frame. For deltaTime 0.05 the steps are
        /// 0.02, 0.02, then 0.01. The first blocked step ends the move and returns false.
        /// </summary>
        private bool Move(Direction direction) {
            float deltaTime = Mathf.Clamp01(Time.deltaTime);
            float tickDeltaTime = 0.02f;
            while (tickDeltaTime < deltaTime) {
                float tick = Mathf.Min(deltaTime, 0.02f);
                if (!this.Move(direction, tick)) return false;
                deltaTime -= tick;
            }
            if (deltaTime > 0f) {
                return this.Move(direction, deltaTime);
            }
            return true;
        }

        /// <summary>
        /// Advances one step along the direction and returns false when a wall or entity stops it.
        /// It also returns false when direction is None. Walls are checked only when the step
        /// crosses into a new cell; inside one cell only other entities are checked.
        /// </summary>
        private bool Move(Direction direction, float deltaTime) {
            if (direction == Direction.None) return false;

            bool walkable = true;
            float targetColumn = this.column;
            float targetRow = this.row;

            if (direction == Direction.Left){
                targetColumn = this.column - this.speed * deltaTime;
                walkable = this.IsWalkable(targetColumn, targetRow, direction);
                if (!walkable) {
                    targetColumn = this.column;
                } else if (Mathf.FloorToInt(targetColumn) != Mathf.FloorToInt(this.column)) {
                    // Corner help: when the row is within 0.1 of the next whole row and that row
                    // is open ahead, the row snaps onto it. An entity grazing a corner is then
                    // slid into the opening instead of being stopped.
                    if (targetRow % 1f > 0.9f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow) + 1)) {
                        targetRow = Mathf.FloorToInt(targetRow) + 1;
                    }
                    if (targetRow % 1f < 0.1f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow) + 1) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow))) {
                        targetRow = Mathf.FloorToInt(targetRow);
                    }
                    // The wall check uses the current row. When the entity straddles two rows
                    // (fraction above 0.1), both cells ahead must be empty.
                    walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(this.row));
                    if (walkable && this.row % 1f > 0.1f) {
                        walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(this.row) + 1);
                    }
                    // Blocked: stop on the whole column the entity is in. From column 3.1 a step
                    // to 2.98 into a wall leaves it at 3.
                    if (!walkable) {
                        targetColumn = Mathf.FloorToInt(this.column);
                    }
                }
            }

            // Same as Left, but a cell change is detected with CeilToInt. From column 3.0 a step
            // to 3.12 changes the ceiling from 3 to 4, so cell 4 is the one checked.
            if (direction == Direction.Right){
                targetColumn = this.column + this.speed * deltaTime;
                walkable = this.IsWalkable(targetColumn, targetRow, direction);
                if (!walkable){
                    targetColumn = this.column;
                } else if (Mathf.CeilToInt(targetColumn) != Mathf.CeilToInt(this.column)) {
                    if (targetRow % 1f > 0.9f && 
                        !this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(targetRow) + 1)){
                        targetRow = Mathf.FloorToInt(targetRow) + 1;
                    }
                    if (targetRow % 1f < 0.1f && 
                        !this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(targetRow) + 1) && 
                        this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(targetRow))){
                        targetRow = Mathf.FloorToInt(targetRow);
                    }
                    walkable = this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(this.row));
                    if (walkable && this.row % 1f > 0.1f) {
                        walkable = this.IsCellEmpty(Mathf.CeilToInt(targetColumn), Mathf.FloorToInt(this.row) + 1);
                    }
                    // Blocked: settle on the whole column below the target. A step from 2.9 to
                    // 3.02 into a wall stops at 3.
                    if (!walkable) {
                        targetColumn = Mathf.FloorToInt(targetColumn);
                    }
                }
            }

            // Vertical copy of the Left case. Any column fraction counts as straddling here (above
            // 0, not above 0.1), so both columns below must be empty.
            if (direction == Direction.Down){
                targetRow = this.row - this.speed * deltaTime;
                walkable = this.IsWalkable(targetColumn, targetRow, direction);
                if (!walkable){
                    targetRow = this.row;
                } else if (Mathf.FloorToInt(targetRow) != Mathf.FloorToInt(this.row)) {
                    if (targetColumn % 1f > 0.9f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.FloorToInt(targetRow))){
                        targetColumn = Mathf.FloorToInt(targetColumn) + 1;
                    }
                    if (targetColumn % 1f < 0.1f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.FloorToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow))){
                        targetColumn = Mathf.FloorToInt(targetColumn);
                    }
                    walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow));
                    if (walkable && this.column % 1f > 0f) {
                        walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.FloorToInt(targetRow));
                    }
                    // Blocked: stop on the whole row the entity is in.
                    if (!walkable) {
                        targetRow = Mathf.FloorToInt(this.row);
                    }
                }
            }

            // Upward version, using ceiling rows to find the cell being entered. A refused step
            // resets targetRow to the current row, so the cell-change test below then finds no
            // change.
            if (direction == Direction.Up){
                targetRow = this.row + this.speed * deltaTime;
                walkable = this.IsWalkable(targetColumn, targetRow, direction);
                if (!walkable){
                    targetRow = this.row;
                }
                if (Mathf.CeilToInt(targetRow) != Mathf.CeilToInt(this.row)) {
                    if (targetColumn % 1f > 0.9f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.CeilToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.FloorToInt(targetRow))){
                        targetColumn = Mathf.FloorToInt(targetColumn) + 1;
                    }
                    if (targetColumn % 1f < 0.1f && 
                        !this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.CeilToInt(targetRow)) && 
                        this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.FloorToInt(targetRow))){
                        targetColumn = Mathf.FloorToInt(targetColumn);
                    }
                    walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn), Mathf.CeilToInt(targetRow));
                    if (walkable && this.column % 1f > 0f) {
                        walkable = this.IsCellEmpty(Mathf.FloorToInt(targetColumn) + 1, Mathf.CeilToInt(targetRow));
                    }
                    // Blocked: settle on the whole row under the target.
                    if (!walkable) {
                        targetRow = Mathf.FloorToInt(targetRow);
                    }
                }
            }

            // The position is written even when blocked, because the clamped target is the stop
            // point.
            this.SetPosition(targetColumn, targetRow);
            return walkable;
        }
 
        /// <summary>
        /// Splits frame time into steps of at most 0.02 s, the same way as Move, for the alignment
        /// movement.
        /// </summary>
        private bool MoveAlignPosition(Direction direction) {
            float deltaTime = Mathf.Clamp01(Time.deltaTime);
            float tickDeltaTime = 0.02f;
            while (tickDeltaTime < deltaTime) {
                float tick = Mathf.Min(deltaTime, 0.02f);
                if (!this.MoveAlignPosition(direction, tick)) return false;
                deltaTime -= tick;
            }
            if (deltaTime > 0f) {
                return this.MoveAlignPosition(direction, deltaTime);
            }
            return true;
        }

        /// <summary>
        /// Moves toward the next half-cell mark in the direction and stops exactly on it. It
        /// returns false once the mark is reached. When the position is already on a mark along
        /// that axis, nothing moves and it returns true.
        /// </summary>
        private bool MoveAlignPosition(Direction direction, float deltaTime) {
            if (direction == Direction.None) return false;

            bool moving = true;
            float targetColumn = this.column;
            float targetRow = this.row;

            if (direction == Direction.Right && targetColumn % 0.5f != 0f){
                // Next multiple of 0.5 above the column. For 3.12: (3.62 / 0.5) = 7.24, truncated
                // to 7, which gives 3.5. Truncation acts as floor here because grid positions are
                // not negative.
                float stopColumn = (int)(((this.column + 0.5f) / 0.5f)) * 0.5f;
                targetColumn = this.column + this.speed * deltaTime;
                if (targetColumn > stopColumn) {
                    targetColumn = stopColumn;
                    moving = false;
                }
            } else if (direction == Direction.Left && targetColumn % 0.5f != 0f){
                // Multiple of 0.5 at or below the column. For 3.38: 6.76 truncates to 6, which
                // gives 3.0.
                float stopColumn = (int)((this.column / 0.5f)) * 0.5f;
                targetColumn = this.column - this.speed * deltaTime;
                if (targetColumn < stopColumn) {
                    targetColumn = stopColumn;
                    moving = false;
                }
            } else if (direction == Direction.Down && targetRow % 0.5f != 0f){
                // Same rounding as Left, applied to the row.
                float stopRow = (int)((this.row / 0.5f)) * 0.5f;
                targetRow = this.row - this.speed * deltaTime;
                if (targetRow < stopRow) {
                    targetRow = stopRow;
                    moving = false;
                }
            } else if (direction == Direction.Up && targetRow % 0.5f != 0f){
                // Same rounding as Right, applied to the row.
                float stopRow = (int)((this.row + 0.5f) / 0.5f) * 0.5f;
                targetRow = this.row + this.speed * deltaTime;
                if (targetRow > stopRow) {
                    targetRow = stopRow;
                    moving = false;
                }
            }
            
            this.SetPosition(targetColumn, targetRow);
            return moving;
        }

        /// <summary>
        /// Nothing moves once the maze is won or before a map is assigned. Only hero, enemy and
        /// trail have per-frame logic.
        /// </summary>
        void Update () {
            if (this.maze.won || this.map == null) return;
            if (this.type == Type.Hero) {
                this.HeroMovementUpdate();
                this.CheckHeroCollisions ();
            } else if (this.type == Type.Enemy) {
                this.EnemyMovementUpdate();
            } else if (this.type == Type.Trail) {
                this.TrailMovementUpdate();
                this.CheckTrailCollisions();
            }
        }

        /// <summary>
        /// Called with the pointer's cell. Passing (-1, -1) clears the target and the joystick
        /// state and eases the hero back to its captured scale. Any other cell is clamped into the
        /// maze and becomes the target while the finger is marked down.
        /// </summary>
        public void MoveHeroTo(int column, int row, bool mouseDown = false){
            if (column < 0 && row < 0) {
                this.targetHeroColumn = this.targetHeroRow = -1f;
                this.joystickPressColumn = this.joystickPressRow = -1f;
                this.fingerDown = false;
                this.joystickDeltaX = this.joystickDeltaY = 0f;
                if (this.defaultScale != Vector3.zero) {
                    Tween.Scale(this, 0.25f, 0f).To(this.defaultScale).Start();
                }
            } else {
                // True when the pointer lands within one cell of the hero on both axes.
                bool sameSpot =
                    Mathf.Abs(column - this.column) <= 1f &&
                    Mathf.Abs(row - this.row) <= 1f;
                // The control mode is chosen only on the press itself. Pressing away from the hero
                // gives joystick mode (when it is allowed); pressing on the hero gives direct
                // steering.
                if (mouseDown) {
                    this.useJoystick = this.joystickControl && !sameSpot;
                }
                this.targetHeroColumn = Mathf.Clamp(column, 0, this.maze.columns - 1);
                this.targetHeroRow = Mathf.Clamp(row, 0, this.maze.rows - 1);
                this.fingerDown = true;
                // Picking up the hero captures its scale once, grows it to 1.5x, then settles at
                // 1.25x while it is held.
                if (sameSpot && mouseDown) {
                    if (this.defaultScale == Vector3.zero) {
                        this.defaultScale = this.transform.localScale;
                    }
                    Tween.Scale(this, 0.25f, 0f).To(this.defaultScale * 1.5f).OnComplete(() => {
                        Tween.Scale(this, 0.1f, 0f).To(this.defaultScale * 1.25f).Start();
                    }).Start();
                }
            }
        }
        
        /// <summary>
        /// Releases the finger but keeps targetHeroColumn and targetHeroRow. In non-joystick mode
        /// the A* branch can still walk to the last target, while direct steering and the joystick
        /// stop.
        /// </summary>
        public void MoveHeroFingerUp(){
            if (this.fingerDown) {
                this.fingerDown = false;
                this.joystickDeltaX = 0f;
                this.joystickDeltaY = 0f;
                if (this.defaultScale != Vector3.zero) {
                    Tween.Scale(this, 0.1f, 0f).To(this.defaultScale).Start();
                }
            }
        }

        /// <summary>
        /// Between cells the hero keeps its direction: Move when both axes sit on half marks,
        /// otherwise MoveAlignPosition back onto one. A new direction is picked only on whole
        /// cells, so it always turns from a cell centre.
        /// </summary>
        private void HeroMovementUpdate(){
            if (this.column % 1f != 0 || this.row % 1f != 0) {
                if (this.column % 0.5f == 0 && this.row % 0.5f == 0) {
                    this.Move(this.moveDirection);
                } else {
                    this.MoveAlignPosition(this.moveDirection);
                }
            } else if (this.targetHeroColumn >= 0) {
                // Default destination is the pointer's cell. Joystick mode replaces it with a
                // point offset from the hero.
                float gridColumn = this.targetHeroColumn;
                float gridRow = this.targetHeroRow;
                if (this.joystickControl && this.useJoystick) {
                    // Releasing the finger in joystick mode clears the anchor and offset, so the
                    // next press starts a fresh joystick.
                    if (!this.fingerDown) {
                        this.joystickPressColumn = this.joystickPressRow = -1f;
                        this.joystickDeltaX = this.joystickDeltaY = 0f;
                        return;
                    }
                    // The first frame of a press only records the anchor; movement begins on a
                    // later frame.
                    if (this.joystickPressColumn < 0) {
                        this.joystickPressColumn = gridColumn;
                        this.joystickPressRow = gridRow;
                        return;
                    }
                    // Pointer offsets are read against a 32x24 reference grid. In a 64x48 maze
                    // both scales are 2, so a drag has to cover twice as many cells to count.
                    float columnScale = this.maze.columns / 32f;
                    float rowScale = this.maze.rows / 24f;
                    float deltaColumn = gridColumn - this.joystickPressColumn;
                    float deltaRow = gridRow - this.joystickPressRow;
                    // Snaps toward one axis: an axis whose offset is under 0.75 of the other's is
                    // zeroed. For example, a drag of (4, 1) becomes (4, 0).
                    if (Mathf.Abs(deltaColumn) < Mathf.Abs(deltaRow) * 0.75f) {
                        deltaColumn = 0f;
                    } 
                    if (Mathf.Abs(deltaRow) < Mathf.Abs(deltaColumn) * 0.75f) {
                        deltaRow = 0f;
                    } 
                    // Offsets under 2 scaled cells on both axes are a dead zone and keep the
                    // previous direction. A larger drag becomes the new direction and moves the
                    // anchor to the pointer, so later drags are measured from there.
                    if (Mathf.Abs(deltaColumn) < 2f * columnScale && 
                        Mathf.Abs(deltaRow) < 2f * rowScale) {
                        deltaColumn = this.joystickDeltaX;
                        deltaRow = this.joystickDeltaY;
                    } else {
                        this.joystickDeltaX = deltaColumn;
                        this.joystickDeltaY = deltaRow;
                        this.joystickPressColumn = this.targetHeroColumn;
                        this.joystickPressRow = this.targetHeroRow;
                    }
                    // Aim 3 scaled cells ahead of the hero along the stored offset. With scale 1
                    // and offset (4, 0), the aim is 12 columns to the right.
                    gridColumn = this.column + this.joystickDeltaX * 3f / columnScale;
                    gridRow = this.row + this.joystickDeltaY * 3f / rowScale;
                }
                LinkedList<Maze.AStarNode> result = null;
                // A* is used only for tap-to-move. Joystick mode always goes to the direct
                // steering below.
                if (!this.joystickControl || !this.useJoystick) {
                    result = this.maze.astar.Search((int)this.column, (int)this.row, (int)gridColumn, (int)gridRow, this);
                }
                // The path is accepted only when it is no longer than a straight Manhattan route:
                // at most 1 + |dx| + |dy| nodes. For (2, 2) to (5, 3) that is 5 nodes. A route
                // that detours falls through to direct steering while the finger is held.
                if (result != null && result.Count > 0 && result.Count <= 1 + Mathf.Abs(this.column - gridColumn) + Mathf.Abs(this.row - gridRow)) {
                    int nextColumn = result.First.Value.column;
                    int nextRow = result.First.Value.row;
                    // Skips the first node when it is the hero's own cell, so the hero heads for
                    // the next one.
                    if (nextColumn == (int)this.column && nextRow == (int)this.row && result.Count > 1) {
                        nextColumn = result.First.Next.Value.column;
                        nextRow = result.First.Next.Value.row;
                    }
                    if (nextColumn != this.column) {
                        this.moveDirection = this.column < nextColumn ? Direction.Right : Direction.Left;
                        this.Move(this.moveDirection);
                    } else if (nextRow != this.row) {
                        this.moveDirection = this.row < nextRow ? Direction.Up : Direction.Down;
                        this.Move(this.moveDirection);
                    }
                } else if (this.fingerDown) {
                    // Direct steering uses whole-cell distances. An axis is tried only when the
                    // distance on it is more than 1, so the hero stops near the pointer rather
                    // than hunting for the exact cell.
                    int deltaColumn = (int)Mathf.Abs(gridColumn - this.column);
                    int deltaRow = (int)Mathf.Abs(gridRow - this.row);
                    bool moving = false;
                    // The longer axis is tried first.
                    if (deltaColumn > deltaRow && deltaColumn > 1) {
                        this.moveDirection = this.column < gridColumn ? Direction.Right : Direction.Left;
                        moving = this.Move(this.moveDirection);
                    } else if (deltaRow > 1) {
                        this.moveDirection = this.row < gridRow ? Direction.Up : Direction.Down;
                        moving = this.Move(this.moveDirection);
                    }
                    // When the preferred axis is blocked, the other axis is tried (the vertical
                    // one again when only it is long enough).
                    if (!moving) {
                        if (deltaColumn <= deltaRow && deltaColumn > 1) {
                            this.moveDirection = this.column < gridColumn ? Direction.Right : Direction.Left;
                            moving = this.Move(this.moveDirection);
                        } else if (deltaRow > 1) {
                            this.moveDirection = this.row < gridRow ? Direction.Up : Direction.Down;
                            moving = this.Move(this.moveDirection);
                        }
                        // Still stuck and more than 2 cells off: step sideways when the diagonal
                        // cell toward the goal is open, to get around the wall in front. Up or
                        // Right are tried first when the goal is on that side or level.
                        if (!moving) {
                            if (deltaColumn > deltaRow && deltaColumn > 2) {
                                if (this.row <= gridRow) {
                                    if (this.IsCellEmpty((int)this.column + (this.column < gridColumn ? 1 : -1), (int)this.row + 1)) {
                                        this.moveDirection = Direction.Up;
                                        moving = this.Move(this.moveDirection);
                                    }
                                }
                                if (!moving && this.row >= gridRow) {
                                    if (this.IsCellEmpty((int)this.column + (this.column < gridColumn ? 1 : -1), (int)this.row - 1)) {
                                        this.moveDirection = Direction.Down;
                                        moving = this.Move(this.moveDirection);
                                    }
                                }
                            } else if (deltaColumn < deltaRow && deltaRow > 2) {
                                // Mirror of the sidestep above for a mostly vertical goal: slide
                                // Right or Left when the diagonal cell ahead is open.
                                if (this.column <= gridColumn) {
                                    if (this.IsCellEmpty((int)this.column + 1, (int)this.row + (this.row < gridRow ? 1 : -1))) {
                                        this.moveDirection = Direction.Right;
                                        moving = this.Move(this.moveDirection);
                                    }
                                }
                                if (!moving && this.column >= gridColumn) {
                                    if (this.IsCellEmpty((int)this.column - 1, (int)this.row + (this.row < gridRow ? 1 : -1))) {
                                        this.moveDirection = Direction.Left;
                                        moving = this.Move(this.moveDirection);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs in three steps each frame: it ends contacts that have been left, starts new ones,
        /// then checks win cells. Contacts are matched to actions through the source node for
        /// clones, so every copy of a piece fires the same action.
        /// </summary>
        private void CheckHeroCollisions(){
            if (this.activeCollisions == null) {
                this.activeCollisions = new List<MazeComponent>();
            }
            // Iterates backwards so RemoveAt does not skip entries. A contact ends once either
            // axis gap is over 0.75, and only active collision actions get "Out".
            for (int i=this.activeCollisions.Count-1; i >= 0; i--) {
                MazeComponent component = this.activeCollisions[i];
                if (Mathf.Abs(component.column - this.column) > 0.75f || 
                    Mathf.Abs(component.row - this.row) > 0.75f) {
                    this.maze.scene.allSceneActions.ForEach((BaseAction a) => {
                        if (a is MazeOnCollisionAction) {
                            if (a.targetNode == (component.cloneOf == null ? component.node : component.cloneOf.node) && 
                                ((MazeOnCollisionAction)a).isActive) {
                                a.InvokeRelations("Out");
                            }
                        }
                    });
                    this.activeCollisions.RemoveAt(i);
                }
            }
            // Enemies are touched at up to 1.25 cells and other entities at 0.75. Entities already
            // in contact are skipped, so "In" fires once per contact.
            foreach (MazeComponent component in this.maze.entities) {
                float scale = component.type == Type.Enemy ? 1.25f : 0.75f;
                if (component == this || component.map == null || !(component.cloneOf == null ? component.mazeCollisionEnabled : component.cloneOf.mazeCollisionEnabled) || 
                    Mathf.Abs(component.column - this.column) > scale || 
                    Mathf.Abs(component.row - this.row) > scale || 
                    this.activeCollisions.Contains(component)) continue;
                // Reaching a solve target fires its solve actions. The target then also counts as
                // a normal contact and gets collision "In".
                if (component.type == Type.Solve) {
                    foreach (BaseAction a in this.node.scene.allSceneActions) {
                        if (a is MazeOnSolveAction && a.targetNode != null) {
                            if (a.targetNode.mazeComponent == component || a.targetNode.mazeComponent == component.cloneOf) {
                                a.InvokeRelations("In");
                            }
                        }
                    }
                } else if (component.type == Type.Enemy) {
                    // Touching an enemy respawns every hero and trail. Returning here skips the
                    // remaining contacts and the win check for this frame.
                    foreach (MazeComponent entity in this.maze.entities) {
                        if (entity.type == Type.Hero || entity.type == Type.Trail) {
                            entity.Spawn();
                        }
                    }
                    return;
                }
                this.activeCollisions.Add(component);
                this.maze.scene.allSceneActions.ForEach((BaseAction a) => {
                    if (a is MazeOnCollisionAction) {
                        if (a.targetNode == (component.cloneOf == null ? component.node : component.cloneOf.node) && 
                            ((MazeOnCollisionAction)a).isActive) {
                            a.InvokeRelations("In");
                        }
                    }
                });
            }
            // Win points are checked after all contacts. The first one within 0.75 on both axes
            // wins, and Update stops moving everything from then on.
            if (this.winPoints != null) {
                foreach (KeyValuePair<int, int> winPoint in this.winPoints) {
                    if (Mathf.Abs(winPoint.Key - this.column) <= 0.75f && 
                        Mathf.Abs(winPoint.Value - this.row) <= 0.75f) {
                        this.maze.Win();
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The trail follows the hero. Between cells it keeps or realigns its direction as the hero
        /// does; on a whole cell it takes the next step of an A* path to the hero's cell.
        /// </summary>
        private void TrailMovementUpdate() {
            if (this.maze.heroComponent == null) return;
            if (this.column % 1f != 0 || this.row % 1f != 0) {
                if (this.column % 0.5f == 0 && this.row % 0.5f == 0) {
                    this.Move(this.moveDirection);
                } else {
                    this.MoveAlignPosition(this.moveDirection);
                }
            } else {
                LinkedList<Maze.AStarNode> result = this.maze.astar.Search((int)this.column, (int)this.row, (int)this.maze.heroComponent.column, (int)this.maze.heroComponent.row, this);
                // It moves only when the path has more than two nodes. From a cell next to the
                // hero it therefore never steps onto the hero's cell.
                if (result != null && result.Count > 2) {
                    int nextColumn = result.First.Value.column;
                    int nextRow = result.First.Value.row;
                    // Skips the first node when it is the trail's own cell.
                    if (nextColumn == (int)this.column && nextRow == (int)this.row && result.Count > 1) {
                        nextColumn = result.First.Next.Value.column;
                        nextRow = result.First.Next.Value.row;
                    }
                    if (nextColumn != (int)this.column) {
                        this.moveDirection = (int)this.column < nextColumn ? Direction.Right : Direction.Left;
                        this.Move(this.moveDirection);
                    } else if (nextRow != (int)this.row) {
                        this.moveDirection = (int)this.row < nextRow ? Direction.Up : Direction.Down;
                        this.Move(this.moveDirection);
                    }
                }
            }
        }

        /// <summary>
        /// A trail touching an enemy (within 1.25 cells) respawns all heroes and trails, like a
        /// hero contact. The check reads each entity's own collision flag rather than its source's.
        /// </summary>
        private void CheckTrailCollisions(){
            foreach (MazeComponent component in this.maze.entities) {
                float scale = component.type == Type.Enemy ? 1.25f : 0.75f;
                if (component == this || component.map == null || !component.mazeCollisionEnabled || 
                    Mathf.Abs(component.column - this.column) > scale || 
                    Mathf.Abs(component.row - this.row) > scale) continue;
                if (component.type == Type.Enemy) {
                    foreach (MazeComponent entity in this.maze.entities) {
                        if (entity.type == Type.Hero || entity.type == Type.Trail) {
                            entity.Spawn();
                        }
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Enemies wander. While they have a direction, they glide to each half-cell mark with
        /// MoveAlignPosition and then continue with Move. A blocked Move clears the direction, so
        /// on the next frame a random one is tried.
        /// </summary>
        private void EnemyMovementUpdate(){
            if (this.enemyMoveDirections == null) {
                this.enemyMoveDirections = new List<Direction>();
            }
            // No direction yet: try a random one of Up, Down, Left or Right. It is kept only when
            // the first move succeeds.
            if (this.moveDirection == Direction.None) {
                Direction direction = (Direction)Random.Range(1, 5);
                if (this.Move(direction)) {
                    this.moveDirection = direction;
                }
            } else if (!this.MoveAlignPosition(this.moveDirection)) {
                // On a whole cell, pick a new direction from the open neighbours.
                if (this.column % 1f == 0 && this.row % 1f == 0) {
                    bool up = this.IsCellEmpty((int)this.column, (int)this.row + 1);
                    bool down = this.IsCellEmpty((int)this.column, (int)this.row - 1);
                    bool left = this.IsCellEmpty((int)this.column - 1, (int)this.row);
                    bool right = this.IsCellEmpty((int)this.column + 1, (int)this.row);
                    bool upLeft = this.IsCellEmpty((int)this.column - 1, (int)this.row + 1);
                    bool upRight = this.IsCellEmpty((int)this.column + 1, (int)this.row + 1);
                    bool downLeft = this.IsCellEmpty((int)this.column - 1, (int)this.row - 1);
                    bool downRight = this.IsCellEmpty((int)this.column + 1, (int)this.row - 1);
                    this.enemyMoveDirections.Clear();
                    if (up) this.enemyMoveDirections.Add(Direction.Up);
                    if (down) this.enemyMoveDirections.Add(Direction.Down);
                    if (left) this.enemyMoveDirections.Add(Direction.Left);
                    if (right) this.enemyMoveDirections.Add(Direction.Right);
                    // Turning back is removed whenever another way is open, so it is used only at
                    // a dead end. While the way straight ahead is open, a side turn is also
                    // dropped when the diagonal cell behind on that side is open. In open areas
                    // the enemy then tends to keep going rather than zig-zag.
                    if (this.moveDirection == Direction.Left) {
                        if (left || down || up) this.enemyMoveDirections.Remove(Direction.Right);
                        if (left) {
                            if (down && downRight) this.enemyMoveDirections.Remove(Direction.Down);
                            if (up && upRight) this.enemyMoveDirections.Remove(Direction.Up);
                        }
                    } else if (this.moveDirection == Direction.Right) {
                        if (right || down || up) this.enemyMoveDirections.Remove(Direction.Left);
                        if (right) {
                            if (down && downLeft) this.enemyMoveDirections.Remove(Direction.Down);
                            if (up && upLeft) this.enemyMoveDirections.Remove(Direction.Up);
                        }
                    } else if (this.moveDirection == Direction.Up) {
                        if (up || left || right) this.enemyMoveDirections.Remove(Direction.Down);
                        if (up) {
                            if (left && downLeft) this.enemyMoveDirections.Remove(Direction.Left);
                            if (right && downRight) this.enemyMoveDirections.Remove(Direction.Right);
                        }
                    } else if (this.moveDirection == Direction.Down) {
                        if (down || left || right) this.enemyMoveDirections.Remove(Direction.Up);
                        if (down) {
                            if (left && upLeft) this.enemyMoveDirections.Remove(Direction.Left);
                            if (right && upRight) this.enemyMoveDirections.Remove(Direction.Right);
                        }
                    }
                    // A random pick among what is left. Failing to move clears the direction, so a
                    // new random one is tried next frame.
                    this.moveDirection = this.enemyMoveDirections[Random.Range(0, this.enemyMoveDirections.Count)];
                    if (!this.Move(this.moveDirection)) {
                        this.moveDirection = Direction.None;
                    }
                } else {
                    // On a half-cell mark between cells, keep going in the same direction.
                    if (!this.Move(this.moveDirection)) {
                        this.moveDirection = Direction.None;
                    }
                }
            }
        }

    }

}
