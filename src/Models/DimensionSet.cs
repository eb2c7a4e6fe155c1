/*
 * Pairs a standard width and height with how far its ratio is from the screen's ratio. Min picks
 * the closer of two, and the second on ties.
 */
using System;

namespace MeetingRoomClientModel.Models {
	public class DimensionSet {

		public double ratio { get; private set; }
		public int width { get; private set; }
		public int height { get; private set; }
		private double aRatio;
		private double diff;

		public DimensionSet(double ratio, int width, int height, double aRatio) {
			this.ratio = ratio;
			this.width = width;
			this.height = height;
			this.aRatio = aRatio;
			diff = Math.Abs(ratio - aRatio);
		}

		public static DimensionSet Min(DimensionSet ds1, DimensionSet ds2) {
			if (ds1.diff < ds2.diff) return ds1;
			return ds2;
		}
	}
}
