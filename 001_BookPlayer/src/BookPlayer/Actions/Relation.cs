/*
 * Plain data that links an action, by id and by reference, to named entry and exit points.
 */
using UnityEngine;

namespace BookPlayer.Actions
{
    public class Relation
    {
        public int actionId;
        public BaseAction action;
        public string inPoint;
        public string exitPoint;
    }
}
