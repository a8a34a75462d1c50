/*
 * Groups units by terrain. Units are placed in 32-pixel map tiles, the tiles inside the units'
 * bounding box get their terrain height, and a raster-scan labeling joins adjacent tiles of equal
 * height into regions. Each label's tile extent is then measured, and wide or tall groups are
 * split into halves along X and/or Y, giving 16 label slots times 4 quadrants for the 64 lists of
 * DividedUnits. Tile state persists between calls and is reset lazily by comparing each tile's
 * SequenceNumber with a counter that DivideUnits increments at its end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace thrts.Game
{
    /// <summary>
    /// 地形による分割
    /// </summary>
    class UnitGroupDivider
    {
        /// <summary>
        /// ユニットに高度をつける
        /// </summary>
        private class Tip
        {
            public int Height;

            /// <summary>
            /// Region label; -1 means not yet labeled in the current call.
            /// </summary>
            public int Label = -1;

            /// <summary>
            /// Counter value from when this tile was last reset; a mismatch marks Height, Label and
            /// Units as left over from an earlier call.
            /// </summary>
            public int SequenceNumber = -1;

            public List<Unit> Units = new List<Unit>();
        }

        /// <summary>
        /// 分割されたユニットのリスト
        /// </summary>
        public List<Unit>[] DividedUnits { get; private set; }

        /// <summary>
        /// ユニットのマップサイズ
        /// </summary>
        int maptipCount;

        /// <summary>
        /// ユニットを高度別に集合させて配列に格納
        /// </summary>
        Tip[] tips;

        /// <summary>
        /// ユニット識別のためのシーケンス番号
        /// </summary>
        int sequenceNumber;

        /// <summary>
        /// ラベリングされたユニットグループの最大座標
        /// </summary>
        Point2D[] Max;

        /// <summary>
        /// ラベリングされたユニットグループの最小座標
        /// </summary>
        Point2D[] Min;

        /// <summary>
        /// クラスのインスタンスを初期化
        /// </summary>
        public UnitGroupDivider(int maptip)
        {
            // The tiles form a square maptip-by-maptip grid stored row by row, index x + y *
            // maptipCount.
            maptipCount = maptip;

            tips = new Tip[maptipCount * maptipCount];
            for (int index = 0; index < maptipCount * maptipCount; index++)
            {
                tips[index] = new Tip();
            }

            // 64 lists are 16 label slots times 4 direction quadrants; the quarter size 16 matches
            // the length of Max and Min.
            DividedUnits = new List<Unit>[64];
            for (int index = 0; index < DividedUnits.Count(); index++)
            {
                DividedUnits[index] = new List<Unit>();
            }

            Max = new Point2D[16];
            Min = new Point2D[16];
        }

        /// <summary>
        /// 与えられたユニットを、近接していたり同タイプや同地形であったりする各グループに分割
        /// </summary>
        public void DivideUnits(World world, IEnumerable<Unit> units)
        {
            // The lists are reused, so they are emptied on each call instead of being reallocated.
            foreach (var dividedUnits in DividedUnits)
            {
                dividedUnits.Clear();
            }

            // 右端と下端と左端と上端
            int right = int.MinValue;
            int bottom = int.MinValue;
            int left = int.MaxValue;
            int top = int.MaxValue;

            int tx;
            int ty;
            Tip tip;
            foreach (Unit unit in units)
            {
                // Tiles are 32 pixels wide; e.g. a unit at (70, 40) lands in tile (2, 1). Units
                // outside the grid are skipped and do not widen the bounding box.
                tx = (int)(unit.Position.X / 32f);
                ty = (int)(unit.Position.Y / 32f);
                if (tx >= 0 && tx < maptipCount && ty >= 0 && ty < maptipCount)
                {
                    if (right < tx)
                    {
                        right = tx;
                    }
                    if (bottom < ty)
                    {
                        bottom = ty;
                    }
                    if (left > tx)
                    {
                        left = tx;
                    }
                    if (top > ty)
                    {
                        top = ty;
                    }

                    tip = tips[tx + (ty * maptipCount)];
                    // Lazy reset: the first touch of a tile in this call clears whatever an
                    // earlier call left in it.
                    if (tip.SequenceNumber != sequenceNumber)
                    {
                        tip.SequenceNumber = sequenceNumber;
                        tip.Label = -1;
                        tip.Units.Clear();
                    }

                    tip.Units.Add(unit);
                }
            }

            // 地形の高度を読み込む
            int i;
            int j;
            Tip t;
            // Every tile in the bounding box gets a height, including tiles without units, so
            // empty tiles of equal height can still link groups during labeling.
            for (i = top; i <= bottom; i++)
            {
                for (j = left; j <= right; j++)
                {
                    t = tips[j + (i * maptipCount)];
                    if (t.SequenceNumber != sequenceNumber)
                    {
                        t.SequenceNumber = sequenceNumber;
                        t.Label = -1;
                        t.Units.Clear();
                    }

                    t.Height = world.Map_.GetLayerHeight(j, i);
                }
            }

            // 高度が同じかつ近接しているユニットをラベリングしてグループ化する
            int label = 0;
            Tip t1;
            Tip t2;
            Tip t3;
            int min;
            int max;
            int maxlabel;
            // Each tile is compared with its left (t2) and upper (t3) neighbour; a neighbour of
            // different height counts as absent, so only side-adjacent tiles of the same height
            // share a label.
            for (i = top; i <= bottom; i++)
            {
                for (j = left; j <= right; j++)
                {
                    t1 = tips[j + (i * maptipCount)];
                    t2 = null;
                    t3 = null;
                    if (i != top)
                    {
                        t3 = tips[j + ((i - 1) * maptipCount)];
                        if (t3.Height != t1.Height)
                        {
                            t3 = null;
                        }
                    }

                    if (j != left)
                    {
                        t2 = tips[j - 1 + (i * maptipCount)];
                        if (t2.Height != t1.Height)
                        {
                            t2 = null;
                        }
                    }

                    if (t2 == null && t3 == null)
                    {
                        // With no matching neighbour, the tile starts a new label.
                        t1.Label = label;
                        label++;
                    }
                    else if (t2 != null && t3 == null)
                    {
                        t1.Label = t2.Label;
                    }
                    else if (t2 == null && t3 != null)
                    {
                        t1.Label = t3.Label;
                    }
                    else if (t2 != null && t3 != null && t2.Label == t3.Label)
                    {
                        t1.Label = t2.Label;
                    }
                    else if (t2 != null && t3 != null)
                    {
                        // Two neighbours with different labels belong to one region. Every tile
                        // scanned so far that has the larger label is renamed to the smaller one,
                        // and labels above it drop by one so they stay contiguous; e.g. merging 1
                        // and 3 turns 3 into 1 and 4 into 3. The next new label is then the
                        // highest remaining label plus one.
                        min = Math.Min(t2.Label, t3.Label);
                        max = Math.Max(t2.Label, t3.Label);
                        t1.Label = min;

                        maxlabel = 0;
                        for (int k = top; k <= i; k++)
                        {
                            for (int l = left; l <= right; l++)
                            {
                                // break only ends the current row, and because k == i is the last
                                // row, the rescan stops just before the current tile.
                                if (k == i && l == j)
                                {
                                    break;
                                }

                                t = tips[l + (k * maptipCount)];
                                if (t.Label == min)
                                {
                                    t.Label = min;
                                }
                                else if (t.Label == max)
                                {
                                    t.Label = min;
                                }
                                else if (t.Label > max)
                                {
                                    t.Label--;
                                }

                                if (t.Label > maxlabel)
                                {
                                    maxlabel = t.Label;
                                }
                            }
                        }

                        label = maxlabel + 1;
                    }

                    // A negative label at this point means the tile state is inconsistent, so it
                    // is treated as an error.
                    if (t1.Label < 0)
                    {
                        // 存在しているといったのに、負のラベルが付いていたらおかしい
                        throw new Exception();
                    }
                }
            }

            // 初期化
            for (int index = 0; index < Max.Length; index++)
            {
                // The extremes start inverted so that the first tile of each label sets both
                // bounds.
                Max[index].X = int.MinValue;
                Max[index].Y = int.MinValue;
                Min[index].X = int.MaxValue;
                Min[index].Y = int.MaxValue;
            }

            int ii;
            int jj;
            Tip tip2;
            int label2;
            int answerLabel;
            for (ii = top; ii <= bottom; ii++)
            {
                for (jj = left; jj <= right; jj++)
                {
                    tip2 = tips[jj + (ii * maptipCount)];
                    // Only tiles that hold units shape a group's extent and contribute units.
                    if (tip2.Units.Count() == 0)
                    {
                        continue;
                    }

                    // Labels above 15 share the last slot, so when there are many regions the
                    // later ones end up in one group.
                    label2 = Math.Min(DividedUnits.Length / 4 - 1, tip2.Label);
                    if (label2 < 0)
                    {
                        continue;
                    }

                    if (Max[label2].X < jj)
                    {
                        Max[label2].X = jj;
                    }
                    if (Max[label2].Y < ii)
                    {
                        Max[label2].Y = ii;
                    }
                    if (Min[label2].X > jj)
                    {
                        Min[label2].X = jj;
                    }
                    if (Min[label2].Y > ii)
                    {
                        Min[label2].Y = ii;
                    }
                }
            }

            // 方位
            for (ii = top; ii <= bottom; ii++)
            {
                for (jj = left; jj <= right; jj++)
                {
                    tip2 = tips[jj + (ii * maptipCount)];
                    if (tip2.Units.Count() == 0)
                    {
                        continue;
                    }

                    label2 = Math.Min(DividedUnits.Length / 4 - 1, tip2.Label);
                    label2 = Math.Max(label2, 0);
                    answerLabel = label2;
                    // A group spanning more than 6 tiles is split at its midpoint; e.g. with Min.X
                    // 2 and Max.X 10 the span is 8, so tile 7 (offset 5 > 4) moves up 16 slots
                    // while tile 6 (offset 4) stays.
                    if (Max[label2].X - Min[label2].X > 6 && jj - Min[label2].X > (Max[label2].X - Min[label2].X) / 2)
                    {
                        answerLabel += DividedUnits.Length / 4;
                    }

                    // The vertical half adds 32, so a tile past both midpoints lands in slot label
                    // + 48, the last quarter of the 64 lists.
                    if (Max[label2].Y - Min[label2].Y > 6 && ii - Min[label2].Y > (Max[label2].Y - Min[label2].Y) / 2)
                    {
                        answerLabel += DividedUnits.Length / 4 * 2;
                    }

                    label2 = Math.Min(DividedUnits.Length - 1, answerLabel);
                    DividedUnits[answerLabel].AddRange(tip2.Units);
                }
            }

            // Advancing the counter marks every tile's state as stale for the next call without
            // clearing the grid.
            sequenceNumber++;
        }
    }
}
