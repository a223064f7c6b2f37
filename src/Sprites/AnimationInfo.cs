/*
 * Maps any frame counter onto a valid index into Frames. In-range counters pass through unchanged,
 * fewer than two frames always give 0, and the LoopBehavior setting decides what happens before
 * the first frame or past the last one.
 */
using GalaxyReimagined.Misc;
using System;
using System.Collections.Generic;

namespace GalaxyReimagined.Sprites;
internal class AnimationInfo {
	public string Name = "";
	public readonly List<FrameInfo> Frames = [];
	public SpriteLoopBehavior LoopBehavior;
	public int IdealFramesPerSecond;

	public int DetermineActualFrame(int frame) {
		if(this.Frames.Count < 2) {
			return 0;
		}
		if(frame < this.Frames.Count && frame >= 0) {
			return frame;
		}
		else {
			return this.LoopBehavior switch {
				SpriteLoopBehavior.StopOnFinalFrame => (frame < 0) ? 0 : (this.Frames.Count - 1),
				SpriteLoopBehavior.StopOnFirstFrame => 0,
				SpriteLoopBehavior.ReverseAndStop => Math.Max((this.Frames.Count * 2) - frame - 2, 0),
				SpriteLoopBehavior.Loop => frame.ModuloPositive(this.Frames.Count),
				SpriteLoopBehavior.ReverseAndLoop => ReverseAndLoop(),
				_ => throw new NotImplementedException(),
			};
		}
		// The cycle is 2n-2 steps long, so the end frames are not shown twice in a row. With 4
		// frames the counter runs 0,1,2,3,2,1 and then repeats.
		int ReverseAndLoop() {
			int withinLoop = frame.ModuloPositive((this.Frames.Count * 2) - 2);
			return (withinLoop < this.Frames.Count) ? withinLoop : (this.Frames.Count * 2) - withinLoop - 2;
		}
	}
}
