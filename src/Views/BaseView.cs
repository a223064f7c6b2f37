/*
 * Each update refreshes input, runs DoInitialize once, and then either advances a pending fade-out
 * or counts the fade-in down and runs the update hooks around the entity tree, with the camera
 * taken from ScrollEntity afterwards. Each render draws the tree between the render hooks into the
 * canvas, lays the fade over it and copies the canvas into the window. SwitchToNewView and
 * Finished are how a view hands over to its successor on the ViewManager stack.
 */
using GalaxyReimagined.Audio;
using GalaxyReimagined.Entities;
using GalaxyReimagined.Entities.Game;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace GalaxyReimagined.Views
{
    /// <summary>
    /// A screen of the game: it owns a 320x200 canvas, an entity tree with a camera, and the hooks
    /// its subclasses fill. Update runs input, the hooks and the entities; Render draws the canvas
    /// and scales it into the window.
    /// </summary>
    internal abstract class BaseView
    {
        /// <summary>
        /// Fade length in updates: _Fade counts down from here to 0 while fading in and up from 0
        /// to here while fading out.
        /// </summary>
        private const int FADE_UPDATES = 20;

        public readonly ViewManager ViewManager;

        /// <summary>
        /// PreserveContents keeps the last frame after another target is bound, so a view stacked
        /// on top can draw this canvas as its background.
        /// </summary>
        public readonly RenderTarget2D Canvas;
        protected readonly Point CanvasSize = new(Constants.CANVAS_WIDTH, Constants.CANVAS_HEIGHT);
        protected readonly ContainerEntity RootEntity;

        public readonly ScrollEntity ScrollEntity;

        /// <summary>
        /// Camera centre in world pixels; follows the ScrollEntity unless it is suspended.
        /// </summary>
        protected Point ViewCenter;

        public Rectangle WindowBounds;

        public bool Finished { get; protected set; }

        /// <summary>
        /// Makes DoInitialize run on the first Update or Render, whichever comes first, rather than
        /// in the constructor.
        /// </summary>
        private bool _Initialized;
        /// <summary>
        /// Starting at the full value makes each new view fade in from black.
        /// </summary>
        private int _Fade = FADE_UPDATES;
        private BaseView? _NextView;

        protected GraphicsDevice GraphicsDevice => ViewManager.GraphicsDevice;
        protected SpriteBatch SpriteBatch => ViewManager.SpriteBatch;
        protected InputManager InputManager => ViewManager.InputManager;
        protected MappedInput MappedInput => ViewManager.MappedInput;
        protected Tileset Tileset => ViewManager.Tileset;
        protected AudioManager AudioManager => ViewManager.AudioManager;
        protected Graphics Graphics => ViewManager.Graphics;

        /// <summary>
        /// With the default centre (160, 100) and a 320x200 canvas this is (0, 0, 320, 200), so
        /// world and canvas coordinates match until the camera moves.
        /// </summary>
        public Rectangle ViewRectangle => new(ViewCenter - new Point(CanvasSize.X / 2, CanvasSize.Y / 2), CanvasSize);

        protected virtual bool HasFade => true;
        public virtual bool BlockParentUpdate => true;
        public virtual bool BlockParentRender => true;

        protected BaseView(ViewManager viewManager)
        {
            ViewManager = viewManager;
            WindowBounds = viewManager.WindowBounds;
            ViewCenter = new(CanvasSize.X / 2, CanvasSize.Y / 2);
            Canvas = new RenderTarget2D(viewManager.GraphicsDevice, CanvasSize.X, CanvasSize.Y, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            RootEntity = new(viewManager, this, true);
            ScrollEntity = new(viewManager, this);
            ScrollEntity.SetParent(RootEntity);
        }

        protected abstract void DoInitialize();
        protected virtual void DoPreEntityUpdate() { }
        protected virtual void DoPostEntityUpdate() { }
        protected virtual void DoPreEntityRender() { }
        protected virtual void DoPostEntityRender() { }
        protected virtual void UpdateCustomInputManagers() { }

        private void EnsureInitialized()
        {
            if (_Initialized)
                return;
            _Initialized = true;
            if (!HasFade)
                _Fade = 0;
            DoInitialize();
        }

        public void Update()
        {
            InputManager.Update(GetCanvasDestination(), ViewRectangle);
            MappedInput.Update();
            UpdateCustomInputManagers();
            // Input is refreshed before initialization and the hooks, so both see this update's
            // presses.
            EnsureInitialized();

            if (_NextView != null)
            {
                // Fading out: no input is handled until the next view takes over.
                if (++_Fade >= FADE_UPDATES)
                {
                    ViewManager.AddViewToStack(_NextView);
                    Finished = true;
                }
                return;
            }
            if (_Fade > 0)
                _Fade--;

            DoPreEntityUpdate();
            RootEntity.Update();
            // Taken after the entities have moved, so the camera shows this update's scroll
            // position.
            if (!ScrollEntity.Suspended)
                ViewCenter = ScrollEntity.Position;
            DoPostEntityUpdate();
        }

        public void Render()
        {
            EnsureInitialized();
            GraphicsDevice.SetRenderTarget(Canvas);
            GraphicsDevice.Clear(Color.Black);

            DoPreEntityRender();
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.PointClamp);
            RootEntity.Render(SpriteBatch, ViewRectangle);
            SpriteBatch.End();
            DoPostEntityRender();

            // The overlay's opacity is _Fade / FADE_UPDATES; for example _Fade 5 draws black at a
            // quarter opacity.
            if (HasFade && _Fade > 0)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                SpriteBatch.Draw(Graphics.Pixel, new Rectangle(Point.Zero, CanvasSize), Color.Black * ((float)_Fade / FADE_UPDATES));
                SpriteBatch.End();
            }

            // The back buffer is cleared so the area outside the canvas rectangle stays black.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(Color.Black);
            SamplerState sampler = ViewManager.ScreenSmoothing switch
            {
                ScreenSmoothing.Linear => SamplerState.LinearClamp,
                ScreenSmoothing.Anisotropic => SamplerState.AnisotropicClamp,
                _ => SamplerState.PointClamp,
            };
            // Opaque blending, since the canvas fully replaces its rectangle.
            SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, sampler);
            SpriteBatch.Draw(Canvas, GetCanvasDestination(), Color.White);
            SpriteBatch.End();
        }

        /// <summary>
        /// Where the canvas lands in the window, by ViewManager.CanvasScaling.
        /// </summary>
        private Rectangle GetCanvasDestination()
        {
            // For a 1920x1080 window the scales are 6 and 5.4; Proportional uses 5.4 for 1728x1080
            // at x 96, the default integer mode uses 5 for 1600x1000 at (160, 40), and it never
            // goes below 1 even when the window is smaller than the canvas.
            Rectangle window = WindowBounds;
            float scaleX = (float)window.Width / CanvasSize.X, scaleY = (float)window.Height / CanvasSize.Y;
            switch (ViewManager.CanvasScaling)
            {
                case CanvasScalingType.Stretch:
                    return window;
                case CanvasScalingType.Proportional:
                    scaleX = scaleY = Math.Min(scaleX, scaleY);
                    break;
                default:
                    scaleX = scaleY = Math.Max(1, (int)Math.Min(scaleX, scaleY));
                    break;
            }
            Point size = new((int)(CanvasSize.X * scaleX), (int)(CanvasSize.Y * scaleY));
            return new Rectangle(window.Center - new Point(size.X / 2, size.Y / 2), size);
        }

        /// <summary>
        /// Replaces this view with another, after a fade-out when HasFade is set.
        /// </summary>
        protected void SwitchToNewView(BaseView view)
        {
            // Later calls during a fade-out or after the handover are ignored, so the first
            // requested view wins.
            if (_NextView != null || Finished)
                return;
            if (HasFade)
            {
                // With a fade, the switch waits until Update has counted _Fade back up to
                // FADE_UPDATES.
                _NextView = view;
                _Fade = 0;
            }
            else
            {
                ViewManager.AddViewToStack(view);
                Finished = true;
            }
        }
    }
}
