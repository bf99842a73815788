/*
 * Advances the moving parts of the level grid by one step: elevators, the fish, scripted red
 * balls, yellow balls, ladder cells, splash sounds and the water current acting on the player.
 * Every method reads and writes the shared DataList grid of byte cell codes, indexed
 * [row][column]. The side lists (Elevators, RedBalls, YellowBalls, Ladders) and PlayerX/PlayerY
 * must be kept in step with that grid, so any code that moves a cell also updates the matching
 * coordinate. Direction values follow a keypad layout in the code: 8 is up, 2 down, 4 left, 6
 * right, and 7 and 9 are up-left and up-right.
 */
using System;
using System.Drawing;
using System.Media;
using System.Windows.Forms;

namespace Bal
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Vertical elevators (8 up, 2 down) move one row per call and horizontal ones (4 left, 6
        /// right) one column, and each reverses its Direction when it cannot move. The locals below
        /// are shared by all elevators in the loop, so each one is set again before it is read for
        /// a new elevator.
        /// </summary>
        private void MoveElevators()
        {
            bool playerOnTop = false;
            bool blocked = false;
            byte cell = 0;
            byte target = 0;
            int x = 0;
            int direction = 0;
            int result = 0;
            int y = 0;
            int row = 0;
            if (Elevators.Count > 0)
            {
                for (int i = 0; i < Elevators.Count; i++)
                {
                    x = Elevators[i].X;
                    y = Elevators[i].Y;
                    direction = Elevators[i].Direction;
                    playerOnTop = false;
                    // playerOnTop holds only when the player is exactly two rows above the
                    // elevator and the cell between them is empty (0). In that case the horizontal
                    // slide further down is skipped for this elevator, and its direction is left
                    // unchanged.
                    if (PlayerX == Elevators[i].X && PlayerY == Elevators[i].Y - 2 && DataList[Elevators[i].Y - 1][Elevators[i].X] == 0)
                    {
                        playerOnTop = true;
                    }
                    switch (direction)
                    {
                        // Upward: k runs from 1 to y-1, so row 0 is never examined. The first cell
                        // that is not 0, 2, 4 or 8 sets result to -2, and the first empty cell
                        // sets result to its row. After that, result is no longer -1 and later
                        // cells are ignored. If every cell up to row 1 is 2, 4 or 8, result stays
                        // -1 and the elevator reverses.
                        case 8:
                            {
                                result = -1;
                                if (y > 0)
                                {
                                    for (int k = 1; k < y; k++)
                                    {
                                        cell = DataList[y - k][x];
                                        if (result == -1)
                                        {
                                            switch (cell)
                                            {
                                                case 0:
                                                case 2:
                                                case 4:
                                                case 8:
                                                    break;
                                                default:
                                                    result = -2;
                                                    break;
                                            }
                                            if (cell == 0)
                                            {
                                                result = y - k;
                                            }
                                        }
                                    }
                                }
                                // The column is shifted up one row, from the empty row down to the
                                // elevator, so the elevator pushes its whole stack. Example:
                                // elevator at row 10, player at row 9, empty at row 8. Row 8 takes
                                // the player (PlayerY becomes 8), row 9 takes the elevator, and
                                // row 10 is cleared below.
                                if (result >= 0)
                                {
                                    for (int r = result; r < y; r++)
                                    {
                                        cell = DataList[r + 1][x];
                                        DataList[r][x] = cell;
                                        if (cell == 2)
                                        {
                                            PlayerY--;
                                        }
                                        // A red ball carried up keeps its RedBalls entry in step:
                                        // the entry found at the old row r+1 is moved to row r.
                                        if (cell == 8)
                                        {
                                            for (int ball = 0; ball < RedBalls.Count; ball++)
                                            {
                                                if (RedBalls[ball].X == x && RedBalls[ball].Y == r + 1)
                                                {
                                                    RedBalls[ball] = new Point(x, r);
                                                }
                                            }
                                        }
                                    }

                                    // Row y still holds the elevator's old copy after the shift,
                                    // so it is cleared before the elevator's Y is decremented.
                                    DataList[y][x] = 0;
                                    Elevators[i].Y--;
                                }
                                else
                                {
                                    Elevators[i].Direction = 2;
                                }

                                break;
                            }
                        // Downward: the elevator moves only when the cell directly below is empty.
                        // It moves alone; unlike the upward case, nothing above it is carried. The
                        // y < GameRows - 1 check keeps the y + 1 index inside the grid.
                        case 2:
                            {
                                result = 0;
                                if (y < GameRows - 1 && DataList[y + 1][x] == 0)
                                {
                                    result = 1;
                                    DataList[y + 1][x] = DataList[y][x];
                                    DataList[y][x] = 0;
                                    Elevators[i].Y++;
                                    // CheckFalling(true) runs after both the grid cells and the
                                    // elevator's Y have been updated.
                                    CheckFalling(true);
                                }

                                if (result == 0)
                                {
                                    Elevators[i].Direction = 8;
                                }

                                break;
                            }
                        // Horizontal elevators do nothing in this switch; they move in the block
                        // below. That block tests the local direction, captured before the switch.
                        // So a vertical elevator that just reversed here can never enter it in the
                        // same call.
                        case 4:
                        case 6:
                            break;
                    }
                    if (!playerOnTop)
                    {
                        if (direction == 4)
                        {
                            // The left edge and an occupied left neighbour both turn the elevator
                            // around to 6 instead of moving it.
                            if (x > 0)
                            {
                                cell = DataList[y][x - 1];
                                if (cell == 0)
                                {
                                    DataList[y][x - 1] = DataList[y][x];
                                    DataList[y][x] = 0;
                                    Elevators[i].X--;
                                    // Carry the stack: walk up from the row above the elevator's
                                    // old position, still using the old column x. Each 2, 4 or 8
                                    // cell moves one column left into an empty target. The walk
                                    // stops at the first other cell or blocked target, or after
                                    // row 0. Example: elevator from (5,10) to (4,10), player at
                                    // (5,9), wall at (5,8). The player moves to (4,9) and PlayerX
                                    // drops to 4, then the wall ends the walk.
                                    row = y - 1;
                                    blocked = false;
                                    while (!blocked && row >= 0)
                                    {
                                        cell = DataList[row][x];
                                        target = DataList[row][x - 1];
                                        switch (cell)
                                        {
                                            case 2:
                                            case 4:
                                            case 8:
                                                if (target == 0)
                                                {
                                                    DataList[row][x - 1] = DataList[row][x];
                                                    DataList[row][x] = 0;
                                                    if (cell == 2)
                                                    {
                                                        PlayerX--;
                                                    }
                                                    if (cell == 8)
                                                    {
                                                        // Every RedBalls entry at the old column in this row
                                                        // is moved one column left, matching the grid write
                                                        // above.
                                                        for (int ball = 0; ball < RedBalls.Count; ball++)
                                                        {
                                                            if (RedBalls[ball].X == x && RedBalls[ball].Y == row)
                                                            {
                                                                RedBalls[ball] = new Point(x - 1, row);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    blocked = true;
                                                }

                                                break;
                                            default:
                                                blocked = true;
                                                break;
                                        }
                                        row--;
                                    }
                                    // CheckFalling(true) is called only after a successful slide,
                                    // once the elevator and any carried cells are in their new
                                    // columns.
                                    CheckFalling(true);
                                }
                                else
                                {
                                    Elevators[i].Direction = 6;
                                }
                            }
                            else
                            {
                                Elevators[i].Direction = 6;
                            }
                        }
                        else if (direction == 6)
                        {
                            // Mirror of the left slide: the right edge (GameColumns - 1) or an
                            // occupied right neighbour reverses the elevator to 4.
                            if (x < GameColumns - 1)
                            {
                                cell = DataList[y][x + 1];
                                if (cell == 0)
                                {
                                    DataList[y][x + 1] = DataList[y][x];
                                    DataList[y][x] = 0;
                                    Elevators[i].X++;
                                    // Same upward carry walk as the left case, reading the old
                                    // column x and writing to x + 1, with PlayerX and RedBalls
                                    // updated for each moved 2 or 8 cell.
                                    row = y - 1;
                                    blocked = false;
                                    while (!blocked && row >= 0)
                                    {
                                        cell = DataList[row][x];
                                        target = DataList[row][x + 1];
                                        switch (cell)
                                        {
                                            case 2:
                                            case 4:
                                            case 8:
                                                if (target == 0)
                                                {
                                                    DataList[row][x + 1] = DataList[row][x];
                                                    DataList[row][x] = 0;
                                                    if (cell == 2)
                                                    {
                                                        PlayerX++;
                                                    }
                                                    if (cell == 8)
                                                    {
                                                        for (int ball = 0; ball < RedBalls.Count; ball++)
                                                        {
                                                            if (RedBalls[ball].X == x && RedBalls[ball].Y == row)
                                                            {
                                                                RedBalls[ball] = new Point(x + 1, row);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    blocked = true;
                                                }

                                                break;
                                            default:
                                                blocked = true;
                                                break;
                                        }
                                        row--;
                                    }
                                    CheckFalling(true);
                                }
                                else
                                {
                                    Elevators[i].Direction = 4;
                                }
                            }
                            else
                            {
                                Elevators[i].Direction = 4;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The fish chases the player only while InWater is set and PlayerX lies within [FishXmin,
        /// FishXmax]; otherwise it patrols left and right. It moves only through cells holding 23,
        /// and is drawn as 27 at its final position.
        /// </summary>
        private void MoveFish()
        {
            bool playerInRange = false;
            playerInRange = false;
            if (InWater && PlayerX >= FishXmin && PlayerX <= FishXmax)
            {
                playerInRange = true;
            }
            // The fish's current cell is set back to 23 before it moves, so no stale 27 is left
            // behind. This also lets the neighbour checks below read 23 around it.
            DataList[FishY][FishX] = 23;
            if (playerInRange)
            {
                // While chasing, the fish faces the player. When the columns are equal it faces 4.
                if (PlayerX > FishX)
                {
                    FishDirection = 6;
                }
                else
                {
                    FishDirection = 4;
                }
                // While chasing, it may also step one row toward the player, but it never rises
                // above WaterSurface + 1. A vertical and a horizontal step can both happen in one
                // call, giving a diagonal move.
                if (PlayerY > FishY && DataList[FishY + 1][FishX] == 23)
                {
                    FishY++;
                }
                if (PlayerY < FishY && FishY > WaterSurface + 1 && DataList[FishY - 1][FishX] == 23)
                {
                    FishY--;
                }
            }
            // The horizontal step stays inside the grid and inside [FishXmin, FishXmax], and needs
            // a 23 cell. When blocked, a patrolling fish reverses, while a chasing fish stays put
            // and keeps facing the player.
            if (FishDirection == 6)
            {
                if (FishX < GameColumns - 1 && FishX < FishXmax && DataList[FishY][FishX + 1] == 23)
                {
                    FishX++;
                }
                else if (!playerInRange)
                {
                    FishDirection = 4;
                }
            }
            else if (FishX > 0 && FishX > FishXmin && DataList[FishY][FishX - 1] == 23)
            {
                FishX--;
            }
            else if (!playerInRange)
            {
                FishDirection = 6;
            }

            DataList[FishY][FishX] = 27;
            // The player is caught when the fish is within one cell on both axes, diagonals
            // included. Example: fish (10,5), player (11,6) gives distances 1 and 1, so it is
            // caught.
            if (Math.Abs(FishX - PlayerX) < 2 && Math.Abs(FishY - PlayerY) < 2)
            {
                GameOver = true;
                // The timer is stopped before the modal MessageBox so no further Tick events run
                // while the box is open. The player cell is rewritten as 2 and the screen redrawn
                // before the box appears. The level is then reloaded and the timer restarted.
                timerGame.Stop();
                DataList[PlayerY][PlayerX] = 2;
                UpdateScreen();
                MessageBox.Show("GAME OVER" + Environment.NewLine + "Red fishes are very dangerous!", "Message");
                LoadLevel(CurrentLevel);
                timerGame.Start();
            }

        }

        /// <summary>
        /// Runs fixed, per-level red-ball moves chosen by CurrentLevel. Levels 310, 311 and any
        /// level not listed move nothing. Each rule writes the grid and also calls
        /// MoveRedBallInDirection with the ball's old coordinates. That call must come before the
        /// RedBalls entry changes, because it finds the ball by those coordinates.
        /// </summary>
        private void MoveRedBall()
        {
            int offsetX = 0;
            int offsetY = 0;
            // RedBallWait counts calls to skip. Each call while it is positive only decrements it.
            // Example: set to 11, the next 11 calls do nothing and the 12th runs the level's
            // rules.
            if (RedBallWait > 0)
            {
                RedBallWait--;
                return;
            }
            switch (CurrentLevel)
            {
                case 308:
                    {
                        // Start trigger for level 308, which fires once: a red ball in cell
                        // (column 7, row 3) with the player at (25,3). The loop records the index
                        // of the RedBalls entry at (7,3); if several match, the last one wins. If
                        // none match, RedBall1Index keeps its earlier value, which is why the next
                        // condition also checks RedBall1Index >= 0.
                        if (DataList[3][7] == 8 && PlayerX == 25 && PlayerY == 3 && !StartRedBall)
                        {
                            StartRedBall = true;
                            for (int i = 0; i < RedBalls.Count; i++)
                            {
                                if (RedBalls[i].X == 7 && RedBalls[i].Y == 3)
                                {
                                    RedBall1Index = i;
                                }
                            }
                        }
                        if (StartRedBall && RedBall1Index >= 0)
                        {
                            if (RedBalls[RedBall1Index].Y == 3)
                            {
                                // On row 3 the tracked ball rolls right one column per call
                                // through empty cells, stopping at column 13.
                                if (RedBalls[RedBall1Index].X < 13 && DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X + 1] == 0)
                                {
                                    DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X + 1] = 8;
                                    DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X] = 0;
                                    RedBalls[RedBall1Index] = new Point(RedBalls[RedBall1Index].X + 1, RedBalls[RedBall1Index].Y);
                                }
                            }
                            // On row 9 the tracked ball rolls left one column per call, down to
                            // column 11. It moves only while the player is in the region PlayerX
                            // <= 16 and PlayerY >= 16.
                            if (RedBalls[RedBall1Index].Y == 9 && RedBalls[RedBall1Index].X > 11 && DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X - 1] == 0 && PlayerX <= 16 && PlayerY >= 16)
                            {
                                DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X - 1] = 8;
                                DataList[RedBalls[RedBall1Index].Y][RedBalls[RedBall1Index].X] = 0;
                                RedBalls[RedBall1Index] = new Point(RedBalls[RedBall1Index].X - 1, RedBalls[RedBall1Index].Y);
                            }
                        }
                        break;
                    }
                case 309:
                    {
                        // The rules below are written in local coordinates and shifted by
                        // offsetX/offsetY. Example: (9 + 6, 7 + 1) is column 15, row 8. The rows
                        // used are therefore 8, 4 and 17.
                        offsetX = 6;
                        offsetY = 1;
                        // The ball at column 15 moves right only when the cell below its
                        // destination (row 9, column 16) is non-zero, so it never moves onto an
                        // empty cell below.
                        if (DataList[7 + offsetY][9 + offsetX] == 8 && DataList[7 + offsetY][10 + offsetX] == 0 && DataList[8 + offsetY][10 + offsetX] != 0)
                        {
                            MoveRedBallInDirection(9 + offsetX, 7 + offsetY, 6);
                            DataList[7 + offsetY][9 + offsetX] = 0;
                            DataList[7 + offsetY][10 + offsetX] = 8;
                        }
                        // Columns 14 down to 12 are scanned right to left, moving balls right. A
                        // ball just moved to col + 1 lies behind the scan, so each ball moves at
                        // most once per call while a row of touching balls advances together.
                        for (int col = 8 + offsetX; col >= 6 + offsetX; col--)
                        {
                            if (DataList[7 + offsetY][col] == 8 && DataList[7 + offsetY][col + 1] == 0)
                            {
                                MoveRedBallInDirection(col, 7 + offsetY, 6);
                                DataList[7 + offsetY][col] = 0;
                                DataList[7 + offsetY][col + 1] = 8;
                            }
                        }
                        // On row 4, columns 13 to 16 are scanned left to right while moving balls
                        // left, for the same reason: a moved ball is never met again.
                        for (int col = 7 + offsetX; col < 11 + offsetX; col++)
                        {
                            if (DataList[3 + offsetY][col] == 8 && DataList[3 + offsetY][col - 1] == 0)
                            {
                                MoveRedBallInDirection(col, 3 + offsetY, 4);
                                DataList[3 + offsetY][col] = 0;
                                DataList[3 + offsetY][col - 1] = 8;
                            }
                        }
                        // Row 17: the ball at column 19 moves left to 18 only when the cell below
                        // the destination (row 18, column 18) is non-zero.
                        if (DataList[16 + offsetY][13 + offsetX] == 8 && DataList[16 + offsetY][12 + offsetX] == 0 && DataList[17 + offsetY][12 + offsetX] != 0)
                        {
                            MoveRedBallInDirection(13 + offsetX, 16 + offsetY, 4);
                            DataList[16 + offsetY][13 + offsetX] = 0;
                            DataList[16 + offsetY][12 + offsetX] = 8;
                        }
                        // Row 17, columns 20 to 22, scanned left to right with leftward moves so
                        // each ball moves at most once.
                        for (int col = 14 + offsetX; col < 17 + offsetX; col++)
                        {
                            if (DataList[16 + offsetY][col] == 8 && DataList[16 + offsetY][col - 1] == 0)
                            {
                                MoveRedBallInDirection(col, 16 + offsetY, 4);
                                DataList[16 + offsetY][col] = 0;
                                DataList[16 + offsetY][col - 1] = 8;
                            }
                        }
                        // Row 4, columns 21 down to 18, scanned right to left with rightward
                        // moves. Columns 13 to 16 of the same row roll the other way in the loop
                        // above.
                        for (int col = 15 + offsetX; col >= 12 + offsetX; col--)
                        {
                            if (DataList[3 + offsetY][col] == 8 && DataList[3 + offsetY][col + 1] == 0)
                            {
                                MoveRedBallInDirection(col, 3 + offsetY, 6);
                                DataList[3 + offsetY][col] = 0;
                                DataList[3 + offsetY][col + 1] = 8;
                            }
                        }
                        break;
                    }
                case 310:
                case 311:
                    break;
                case 312:
                    {
                        offsetX = 0;
                        offsetY = 0;
                        // A ball at (14,8) sets a pause of 11 skipped calls. The rest of this
                        // call's rules still run first.
                        if (DataList[8 + offsetY][14 + offsetX] == 8)
                        {
                            RedBallWait = 11;
                        }
                        // A ball directly under a 19 cell at column 15 moves up into it, replacing
                        // the 19, and SoundEat1 plays only when Glob.Sound is set and SoundError
                        // is not. The leftward roll along row 8 columns 12 to 15 runs only when
                        // this rule does not fire.
                        if (DataList[7 + offsetY][15 + offsetX] == 19 && DataList[8 + offsetY][15 + offsetX] == 8)
                        {
                            MoveRedBallInDirection(15 + offsetX, 8 + offsetY, 8);
                            DataList[8 + offsetY][15 + offsetX] = 0;
                            DataList[7 + offsetY][15 + offsetX] = 8;
                            if (!SoundError & Glob.Sound)
                            {
                                SoundEat1.Play();
                            }
                        }
                        else
                        {
                            for (int col = 12 + offsetX; col <= 15 + offsetX; col++)
                            {
                                if (DataList[8 + offsetY][col] == 8 && DataList[8 + offsetY][col - 1] == 0)
                                {
                                    MoveRedBallInDirection(col, 8 + offsetY, 4);
                                    DataList[8 + offsetY][col] = 0;
                                    DataList[8 + offsetY][col - 1] = 8;
                                }
                            }
                        }
                        // Row 8, columns 16 to 18, roll left, scanned left to right so each ball
                        // moves at most once.
                        for (int col = 16 + offsetX; col <= 18 + offsetX; col++)
                        {
                            if (DataList[8 + offsetY][col] == 8 && DataList[8 + offsetY][col - 1] == 0)
                            {
                                MoveRedBallInDirection(col, 8 + offsetY, 4);
                                DataList[8 + offsetY][col] = 0;
                                DataList[8 + offsetY][col - 1] = 8;
                            }
                        }
                        // Up-left step (7) from (19,9) to (18,8). It requires both (18,8) and
                        // (19,8) to be empty.
                        if (DataList[9 + offsetY][19 + offsetX] == 8 && DataList[8 + offsetY][18 + offsetX] == 0 && DataList[8 + offsetY][19 + offsetX] == 0)
                        {
                            MoveRedBallInDirection(19 + offsetX, 9 + offsetY, 7);
                            DataList[9 + offsetY][19 + offsetX] = 0;
                            DataList[8 + offsetY][18 + offsetX] = 8;
                        }
                        // Up-left step from (20,10) to (19,9), taken only while a 4 cell sits at
                        // (19,10) and both (19,9) and (20,9) are empty.
                        if (DataList[10 + offsetY][20 + offsetX] == 8 && DataList[10 + offsetY][19 + offsetX] == 4 && DataList[9 + offsetY][19 + offsetX] == 0 && DataList[9 + offsetY][20 + offsetX] == 0)
                        {
                            MoveRedBallInDirection(20 + offsetX, 10 + offsetY, 7);
                            DataList[10 + offsetY][20 + offsetX] = 0;
                            DataList[9 + offsetY][19 + offsetX] = 8;
                        }
                        // Push: a ball at (21,10) moves left into the 4 cell at (20,10), and that
                        // 4 is moved one column left to the empty (19,10).
                        if (DataList[10 + offsetY][21 + offsetX] == 8 && DataList[10 + offsetY][20 + offsetX] == 4 && DataList[10 + offsetY][19 + offsetX] == 0)
                        {
                            MoveRedBallInDirection(21 + offsetX, 10 + offsetY, 4);
                            DataList[10 + offsetY][21 + offsetX] = 0;
                            DataList[10 + offsetY][20 + offsetX] = 8;
                            DataList[10 + offsetY][19 + offsetX] = 4;
                        }
                        // A ball at (20,9) rolls right to (21,9) when that cell is empty.
                        if (DataList[9 + offsetY][20 + offsetX] == 8 && DataList[9 + offsetY][21 + offsetX] == 0)
                        {
                            MoveRedBallInDirection(20 + offsetX, 9 + offsetY, 6);
                            DataList[9 + offsetY][20 + offsetX] = 0;
                            DataList[9 + offsetY][21 + offsetX] = 8;
                        }
                        // Grid and list agree on the destination: both move the ball from (19,10)
                        // to (20,9). The grid is written directly, and direction 9 adds 1 to X and
                        // subtracts 1 from Y in the list.
                        if (DataList[10 + offsetY][19 + offsetX] == 8 && DataList[10 + offsetY][20 + offsetX] == 4 && DataList[9 + offsetY][19 + offsetX] == 0)
                        {
                            MoveRedBallInDirection(19 + offsetX, 10 + offsetY, 9);
                            DataList[10 + offsetY][19 + offsetX] = 0;
                            DataList[9 + offsetY][20 + offsetX] = 8;
                        }
                        // Row 10, columns 18 down to 11, scanned right to left. A ball moves right
                        // into an empty cell, or pushes a 4 cell one column further when the cell
                        // after it is empty. The 4 is copied to col + 2 before the ball overwrites
                        // col + 1. Example: ball at 15, 4 at 16, empty 17 gives empty 15, ball 16,
                        // 4 at 17.
                        for (int col = 18 + offsetX; col >= 11 + offsetX; col--)
                        {
                            if (DataList[10 + offsetY][col] == 8 && (DataList[10 + offsetY][col + 1] == 0 || (DataList[10 + offsetY][col + 1] == 4 && DataList[10 + offsetY][col + 2] == 0)))
                            {
                                if (DataList[10 + offsetY][col + 1] == 4)
                                {
                                    DataList[10 + offsetY][col + 2] = DataList[10 + offsetY][col + 1];
                                }
                                MoveRedBallInDirection(col, 10 + offsetY, 6);
                                DataList[10 + offsetY][col] = 0;
                                DataList[10 + offsetY][col + 1] = 8;
                            }
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Updates only RedBalls, never the grid. Every entry at (x, y) is moved, not just the
        /// first. Only directions 4, 6, 7, 8 and 9 are handled; any other value leaves the point
        /// unchanged.
        /// </summary>
        private void MoveRedBallInDirection(int x, int y, int direction)
        {
            for (int i = 0; i < RedBalls.Count; i++)
            {
                if (RedBalls[i].X == x && RedBalls[i].Y == y)
                {
                    switch (direction)
                    {
                        case 4:
                            RedBalls[i] = new Point(RedBalls[i].X - 1, RedBalls[i].Y);
                            break;
                        case 6:
                            RedBalls[i] = new Point(RedBalls[i].X + 1, RedBalls[i].Y);
                            break;
                        case 7:
                            RedBalls[i] = new Point(RedBalls[i].X - 1, RedBalls[i].Y - 1);
                            break;
                        case 8:
                            RedBalls[i] = new Point(RedBalls[i].X, RedBalls[i].Y - 1);
                            break;
                        case 9:
                            RedBalls[i] = new Point(RedBalls[i].X + 1, RedBalls[i].Y - 1);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each yellow ball with Direction 2, 4, 6 or 8 moves one cell per call into a 0 or 25 cell
        /// and is written as 9. At the grid edge or any other cell its Direction is set to 0, so it
        /// stays still until something else gives it a new direction. Balls are handled in list
        /// order, so a ball earlier in the list can free or fill the cell a later one checks.
        /// </summary>
        private void MoveYellowBall()
        {
            for (int i = 0; i < YellowBalls.Count; i++)
            {
                switch (YellowBalls[i].Direction)
                {
                    case 2:
                        {
                            if (YellowBalls[i].Y < GameRows - 1 && (DataList[YellowBalls[i].Y + 1][YellowBalls[i].X] == 0 || DataList[YellowBalls[i].Y + 1][YellowBalls[i].X] == 25))
                            {
                                // The vacated cell is always written as 0, even if it held 25
                                // before the ball entered. RecoverLadders writes 25 back at
                                // positions in Ladders.
                                DataList[YellowBalls[i].Y][YellowBalls[i].X] = 0;
                                DataList[YellowBalls[i].Y + 1][YellowBalls[i].X] = 9;
                                YellowBalls[i].Y++;
                            }
                            else
                            {
                                YellowBalls[i].Direction = 0;
                            }

                            break;
                        }
                    case 4:
                        {
                            if (YellowBalls[i].X > 0 && (DataList[YellowBalls[i].Y][YellowBalls[i].X - 1] == 0 || DataList[YellowBalls[i].Y][YellowBalls[i].X - 1] == 25))
                            {
                                DataList[YellowBalls[i].Y][YellowBalls[i].X] = 0;
                                DataList[YellowBalls[i].Y][YellowBalls[i].X - 1] = 9;
                                YellowBalls[i].X--;
                            }
                            else
                            {
                                YellowBalls[i].Direction = 0;
                            }

                            break;
                        }
                    case 6:
                        {
                            if (YellowBalls[i].X < GameColumns - 1 && (DataList[YellowBalls[i].Y][YellowBalls[i].X + 1] == 0 || DataList[YellowBalls[i].Y][YellowBalls[i].X + 1] == 25))
                            {
                                DataList[YellowBalls[i].Y][YellowBalls[i].X] = 0;
                                DataList[YellowBalls[i].Y][YellowBalls[i].X + 1] = 9;
                                YellowBalls[i].X++;
                            }
                            else
                            {
                                YellowBalls[i].Direction = 0;
                            }

                            break;
                        }
                    case 8:
                        {
                            if (YellowBalls[i].Y > 0 && (DataList[YellowBalls[i].Y - 1][YellowBalls[i].X] == 0 || DataList[YellowBalls[i].Y - 1][YellowBalls[i].X] == 25))
                            {
                                DataList[YellowBalls[i].Y][YellowBalls[i].X] = 0;
                                DataList[YellowBalls[i].Y - 1][YellowBalls[i].X] = 9;
                                YellowBalls[i].Y--;
                            }
                            else
                            {
                                YellowBalls[i].Direction = 0;
                            }

                            break;
                        }
                }
            }

        }

        /// <summary>
        /// Each Ladders position whose cell is now 0 gets 25 again. A position still occupied by
        /// something else is left alone until it is cleared.
        /// </summary>
        private void RecoverLadders()
        {
            for (int i = 0; i < Ladders.Count; i++)
            {
                if (DataList[Ladders[i].Y][Ladders[i].X] == 0)
                {
                    DataList[Ladders[i].Y][Ladders[i].X] = 25;
                }
            }

        }

        /// <summary>
        /// Math.Round with no mode rounds halves to the nearest even number, so 2.5 gives 2 and 3.5
        /// gives 4, before the cast to int.
        /// </summary>
        private int RoundToInt(double value)
        {
            return (int)Math.Round(value);
        }

        /// <summary>
        /// FallY is reset to -1 whether or not sound plays. big selects SoundSplash2, otherwise
        /// SoundSplash1, and either plays only when Glob.Sound is set and SoundError is not.
        /// </summary>
        private void Splash(bool big)
        {
            FallY = -1;
            if (!SoundError & Glob.Sound)
            {
                if (big)
                {
                    SoundSplash2.Play();
                }
                else
                {
                    SoundSplash1.Play();
                }
            }

        }

        /// <summary>
        /// The current moves the player one column right only when InWater is set, the player is
        /// not falling, Stroming is 6 and the right neighbour is 20 or 23. Only direction 6 is
        /// handled here.
        /// </summary>
        private void Stroom()
        {
            if (InWater && !Falling && Stroming == 6 && PlayerX < GameColumns - 1 && (DataList[PlayerY][PlayerX + 1] == 20 || DataList[PlayerY][PlayerX + 1] == 23))
            {
                // The vacated cell is refilled with 20 when the player is on the WaterSurface row
                // and the cell above is not 1, 15 or 16; otherwise it is refilled with 23.
                if (PlayerY == WaterSurface && DataList[PlayerY - 1][PlayerX] != 1 && DataList[PlayerY - 1][PlayerX] != 15 && DataList[PlayerY - 1][PlayerX] != 16)
                {
                    DataList[PlayerY][PlayerX] = 20;
                }
                else
                {
                    DataList[PlayerY][PlayerX] = 23;
                }
                // PlayerX is advanced before the 2 is written, so the player cell lands in the new
                // column.
                PlayerX++;
                DataList[PlayerY][PlayerX] = 2;
            }
        }
    }
}
