using System.Collections.Generic;
using UnityEngine;

/*
 * @Description: Renders on an immediate down/up sample of a camera (Dynamically scale the resolution)
 */

namespace IxvoZo
{
    /// <summary>
    /// Scene cameras draw into one scaled render texture. A camera added to this object then draws
    /// that texture full screen in OnPostRender.
    /// </summary>
    public class ScreenResolutionChanger : MonoBehaviour
    {
        [Tooltip("Sets tyhe resolution increment or decrment. < 1: Downsample ; > 1SuperSample")]
        public float resolutionMultiplier = 1.0f;   //Scale factor of the device Resolution

        [Tooltip("Connfigures the filter mode of the output texture. Use only point or biliniar")]
        public FilterMode textureFilterMode;        //The texture filtermode to apply (pointm bilinear, etc)

        [Tooltip("Configures the texture antialiasing")]
        public int textureAntialias;                //The anti alias of the texture (2X, 4X)

        [Tooltip("The first camera depth that will be taken into account")]
        public int cameraDepthStart;                //The start oth the cameradepth to render
        
        [Tooltip("The last camera that will be computed")]
        public int cameraDepthFinish;               //The fimish of the cameradepth to render

        [Tooltip("The depth of the rt camera. use this to avoid dowmsamplig the hud for example")]
        public float cameraDepth;                   //This is the depth of the camera that renders the actual rt to the screen

        [Tooltip("Render texturte format")]
        public RenderTextureFormat rtFormat = RenderTextureFormat.ARGB4444;
        
        [Tooltip("Wich material you whant to render the image. Normally Unlit/texture")]
        public Material renderMaterial;             //The material to render de actual rt. Normally this is the texture

        [Tooltip("Wich mesh is goong to be used to render the texture. Normally a Quad")]                                   //The mesh to render the rt to screen. Normaly this is a quad with scale = 1
        public Mesh meshToRenderRT;                  
        
        [Tooltip("Initialize on Awake")]
        public bool enableOnAwake = true;            //Initializes on start. On this case, using a manager would be recommended to call this

        [Tooltip("Should it update all the time. Tru to set this on when deploying. Usefull for testing in edit mode")]
        public bool updateOnlyOnAwake = true;        //It will abskip any update on this variables. Normally it would be recommended take them in account in game. At edditor it shulndt be taken into account
        
        public RenderTexture renderTexture;          //The actual render texture
        
        private List<Camera> sceneCameras;           //The array of cameras to render and replace them with the rt
        private Transform myTransform;               //Camera transform for caching


        //This variables are used if Update and OnPostRender will be taken in account
        private float lastResoultionMultiplier;      
        private int lastAntialiasSetting;

        void Awake()
        {
            if (enableOnAwake)
            {
                Initialize();
            }
        }

        /// <summary>
        /// This defaults to all scene depth cameras
        /// </summary>
        public void Initialize()
        {
            Initialize(null);
        }

        /// <summary>
        /// Inits the proces. Oportunity to take in account bot the start and finish cameras or explicitly decide
        /// wich cameras you wish to downsample. Bear in mind of the render time. Post effects can harm performance
        /// </summary>
        public void Initialize(Camera[] _camerasToRender)
        {
            // A second call skips adding another camera but still re-collects cameras and rebuilds
            // the texture.
            if (myTransform != null)
            {
                Debug.LogWarning("[WARNING] Already initalized");
            }
            else
            {
                myTransform = this.GetComponent<Transform>();

                Camera camera = gameObject.AddComponent<Camera>();
                // This camera culls nothing and never clears, so its only output is the quad drawn
                // in OnPostRender. Its depth decides which cameras draw over it, such as the HUD.
                camera.clearFlags = CameraClearFlags.Nothing;
                camera.backgroundColor = new Color(0, 0, 0, 0);
                camera.orthographic = true;
                camera.orthographicSize = 1.0f;
                camera.nearClipPlane = 0.1f;
                camera.farClipPlane = 1.0f;
                camera.cullingMask = 0;
                camera.hdr = false;
                camera.useOcclusionCulling = false;
                camera.depth = cameraDepth;
                camera.rect = new Rect(0, 0, 1, 1);
                camera.targetTexture = renderTexture;          
            }

            // Cameras must be collected before ConfigureRenderTexture, which points them at the
            // new texture.
            FindCameras(_camerasToRender);
            ConfigureRenderTexture();         
        }

        void Update()
        {
            if (!updateOnlyOnAwake)
            {
                // Rebuilds only when the multiplier or antialiasing actually changes, since each
                // rebuild allocates a new texture.
                if (lastResoultionMultiplier != resolutionMultiplier || lastAntialiasSetting != textureAntialias)
                {
                    lastResoultionMultiplier = resolutionMultiplier;
                    lastAntialiasSetting = textureAntialias;
                    ConfigureRenderTexture();
                }
            }
        }

        private void ConfigureRenderTexture()
        {
            // For example, a 1920x1080 screen at 0.5 gives 960x540. Very small multipliers are
            // clamped to 4 pixels.
            int width = (int)((float)Screen.width * resolutionMultiplier);
            int height = (int)((float)Screen.height * resolutionMultiplier);

            //Texture cannot be 0
            if (width < 4)
            {
                width = 4;
            }

            if (height < 4)
            {
                height = 4;
            }
           
            CreateRT(width, height, 16, textureFilterMode);
            SetCamerasRenderTarget(renderTexture);
        }

        private void CreateRT(int _width, int _height, int _depth, FilterMode _filtermode)
        {
            // A new texture is made on every rebuild; the previous one is only replaced in the
            // field and the material.
            renderTexture = new RenderTexture(_width, _height, _depth, rtFormat);
            renderTexture.useMipMap = false;
            renderTexture.anisoLevel = 0;
            renderTexture.wrapMode = TextureWrapMode.Clamp;
            renderTexture.filterMode = _filtermode;
            renderTexture.antiAliasing = textureAntialias;
            renderTexture.Create();
            renderMaterial.mainTexture = renderTexture;
        }

        private void FindCameras(Camera[] _camerasToRender)
        {            
            sceneCameras = new List<Camera>();

            if(_camerasToRender != null)
            {
                sceneCameras.AddRange(_camerasToRender);                
            }

            // An empty or null list falls back to every active camera whose depth lies within the
            // inclusive start and finish range.
            if (sceneCameras.Count == 0)
            {
                for(int i = 0; i < Camera.allCameras.Length; i++)
                {
                    Camera cam = Camera.allCameras[i];
                    if(cam.depth >= cameraDepthStart && cam.depth <= cameraDepthFinish)
                    {
                        sceneCameras.Add(cam);
                    }
                }
            }
        }

        /// <summary>
        /// For this process its important to first set the camera to the rt, and allowing them to be rendered.
        /// After its post process is taken into account, or the image its rendered back, then it would be neccesary to free up the memory by removing the rt
        /// On this case its been set to null.
        /// </summary>
        private void SetCamerasRenderTarget(RenderTexture _target)
        {
            // This discards the current texture, not the target passed in.
            if(renderTexture != null)
            {
                renderTexture.DiscardContents();
            }

            if (sceneCameras == null)
            {
                return;
            }

            for (int i = 0; i < sceneCameras.Count; i++)
            {
                if (sceneCameras[i] != null)
                {
                    sceneCameras[i].targetTexture = _target;                 
                }
            }
        }

        public void UpdateCameras()
        {
            FindCameras(null);            
            SetCamerasRenderTarget(renderTexture);
        }

        /// <summary>
        /// Once this camera finishes rendering, the scaled image is drawn as a quad in 0 to 1
        /// orthographic space. The 0.5 offset centers a unit quad on the screen.
        /// </summary>
        void OnPostRender() {

            //Renders the rt to screen.
            GL.PushMatrix();
            GL.LoadOrtho();                     
            renderMaterial.SetPass(0);                     
            Graphics.DrawMeshNow(meshToRenderRT, myTransform.position + new Vector3(0.5f, 0.5f, 0f), myTransform.rotation);                      
            GL.PopMatrix();

            //This is important for memory managment. after render has finished the rtex dont store the information. Avoid using is to mobile here
            renderTexture.DiscardContents();
        }

        /// <summary>
        /// Gives the cameras back to the screen so they do not keep rendering into an unseen
        /// texture.
        /// </summary>
        void OnDisable()
        {
            SetCamerasRenderTarget(null);      
        }
    }
}
