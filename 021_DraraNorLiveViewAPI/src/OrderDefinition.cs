/*
 * Builds a sort order as two parallel lists, one field name and one direction per entry, which
 * every method keeps the same length and index-aligned.
 */
using System.Collections.Generic;

namespace DraraNor.LiveView.API
{
    public class OrderDefinition
    {
        public enum Direction
        {
            ASC, DESC
        }

        internal List<Direction> directions = new List<Direction>();
        internal List<string> fields = new List<string>();

        public OrderDefinition() { }

        /// <summary>
        /// A null order or an empty directions array leaves both lists empty; any server direction
        /// other than ASC becomes DESC.
        /// </summary>
        internal OrderDefinition(orderbytype order)
        {
            if (order == null || order.directions == null || order.directions.Length == 0)
            {
                return;
            }

            foreach (orderbytypeDirections d in order.directions)
            {
                fields.Add(d.field);
                directions.Add(d.direction == orderbytypeDirectionsDirection.ASC ? Direction.ASC : Direction.DESC);
            }
        }

        /// <summary>
        /// Each field gets the same direction, so Add(DESC, "a", "b") grows both lists by two;
        /// returning this lets calls chain.
        /// </summary>
        public OrderDefinition Add(Direction dir, params string[] newfields)
        {
            foreach (var field in newfields)
            {
                directions.Add(dir);
                fields.Add(field);
            }
            return this;
        }

        public static Direction Reverse(Direction d)
        {
            return (d == Direction.ASC ? Direction.DESC : Direction.ASC);
        }

        /// <summary>
        /// Returns a new definition with the same fields and each direction flipped, leaving this
        /// one unchanged.
        /// </summary>
        public OrderDefinition Reverse()
        {
            OrderDefinition od = new OrderDefinition();
            od.fields.AddRange(fields);
            foreach (Direction d in directions)
            {
                od.directions.Add(Reverse(d));
            }

            return od;
        }
    }
}
