/*
 * Keeps a docked Splitter at a fixed fraction of its parent's client size. It hooks the parent's
 * Resize event and recomputes SplitPosition from the fraction on each resize. When the user drags
 * the splitter, it updates the fraction.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace eldanix {
	[ComVisibleAttribute(false)]
	public class mySplitter : Splitter {
		float splitter_factor = 0.5F;
		Control last_parent = null;

		public mySplitter() {
		}

		public mySplitter(float factor) {
			this.splitter_factor = factor;
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				this.CleanupParent();
			}

			base.Dispose(disposing);
		}

		protected override void OnParentChanged(EventArgs e) {
			// Unhooks the previous parent before hooking the new one. last_parent keeps the
			// control that was hooked, so the handler can be removed from it after Parent has
			// changed.
			this.CleanupParent();
			if (this.Parent != null)
				this.Parent.Resize += new EventHandler(this.OnParentResized);
			this.last_parent = base.Parent;

			base.OnParentChanged(e);
		}

		private void CleanupParent() {
			if (this.last_parent != null) {
				this.last_parent.Resize -= new EventHandler(this.OnParentResized);
				this.last_parent = null;
			}
		}

		protected virtual void OnParentResized(object sender, EventArgs e) {
			this.MoveSplitter();
		}

		protected virtual void MoveSplitter() {
			if (this.Parent != null) {
				switch (this.Dock) {
					case DockStyle.Left:
					case DockStyle.Right:
						// The fraction times the client size, truncated by the int cast: width 800
						// at 0.5 gives 400, and width 333 at 0.5 gives 166. Fill and None docks
						// leave SplitPosition alone.
						this.SplitPosition = (int)(this.Parent.ClientSize.Width * this.splitter_factor);
						break;
					case DockStyle.Bottom:
					case DockStyle.Top:
						this.SplitPosition = (int)(this.Parent.ClientSize.Height * this.splitter_factor);
						break;
				}
			}
		}

		protected override void OnSplitterMoving(SplitterEventArgs sevent) {
			base.OnSplitterMoving(sevent);

			if (this.Parent != null) {
				switch (this.Dock) {
					case DockStyle.Left:
					case DockStyle.Right:
						// The ratio is taken after the base class has moved SplitPosition along
						// with the drag, so later parent resizes keep this proportion.
						this.splitter_factor = (float)this.SplitPosition / (float)this.Parent.ClientSize.Width;
						break;
					case DockStyle.Bottom:
					case DockStyle.Top:
						this.splitter_factor = (float)this.SplitPosition / (float)this.Parent.ClientSize.Height;
						break;
				}
			}
		}

		[CategoryAttribute("Appearance"), DescriptionAttribute("Set relative dimension of docked control in 0.0-1.0 range.")]
		public float Factor {
			get { return this.splitter_factor; }
			set {
				// Values that Utils.Between rejects against 0.0 and 1.0 fall back to 0.5, and the
				// splitter is moved at once.
				this.splitter_factor = Utils.Between(0.0F, value, 1.0F) ? value : 0.5F;
				this.MoveSplitter();
			}
		}
	}
}
