/*
 * Names an unselectable obstacle and holds its footprint size, model path and emission colors.
 */
using System;

namespace thrts
{
    public class UnselectableObstacleParamater
    {
        public string Name = string.Empty;
        public int Size = 1;
        public string ObjectPath = string.Empty;
        public Tuple<int, Color>[] ObjectEmissionColors = new Tuple<int, Color>[0];
    }
}
