/*
 * Extends L2DMatrix44 with layout helpers for a model of fixed width and height. Edge, centre and
 * size requests become translate and scale calls based on the current scale.
 */
using UnityEngine;

namespace live2d.framework
{
	public class L2DModelMatrix : L2DMatrix44
	{
		private float width;
		private float height;

		public L2DModelMatrix (float w, float h)
		{
			this.width = w;
			this.height = h;
		}

		public void setPosition (float x, float y)
		{
			translate (x, y);
		}

		public void setCenterPosition (float x, float y)
		{
			// Sizes use the current scale, so call setWidth or setHeight before positioning.
			float w = width * getScaleX ();
			float h = height * getScaleY ();
			translate (x - w / 2, y - h / 2);
		}

		public void top (float y)
		{
			setY (y);
		}

		public void bottom (float y)
		{
			float h = height * getScaleY ();
			translateY (y - h);
		}

		public void left (float x)
		{
			setX (x);
		}

		public void right (float x)
		{
			float w = width * getScaleX ();
			translateX (x - w);
		}

		public void centerX (float x)
		{
			float w = width * getScaleX ();
			translateX (x - w / 2);
		}

		public void centerY (float y)
		{
			float h = height * getScaleY ();
			translateY (y - h / 2);
		}

		public void setX (float x)
		{
			translateX (x);
		}

		public void setY (float y)
		{
			translateY (y);
		}

		public void setHeight (float h)
		{
			float scaleX = h / height;
			// Y is scaled by the negated X factor, which flips it; e.g. height 4 and setHeight(2)
			// give scale(0.5, -0.5).
			float scaleY = -scaleX;

			scale (scaleX, scaleY);
		}

		public void setWidth (float w)
		{
			float scaleX = w / width;
			float scaleY = -scaleX;

			scale (scaleX, scaleY);
		}
	}
}
