/*
 * Loads a Live2D model from its assigned assets, draws it, and plays one motion over and over.
 * Start initialises Live2D, parses the model JSON, loads the moc bytes, binds each texture by
 * index, optionally loads physics and pose, builds the canvas matrix and loads the motion.
 * OnRenderObject combines the transform with that matrix on every render pass. In edit mode it
 * only updates and draws. In play mode it restarts the motion whenever the queue is empty and
 * applies motion, physics and pose values unless isPause is set.
 */
using UnityEngine;
using live2d;
using live2d.framework;
 
[ExecuteInEditMode]
public class SimpleModel : MonoBehaviour
{
    private Live2DModelUnity live2DModel;
    private Live2DMotion motion;
    private MotionQueueManager motionMgr;
    private Matrix4x4 live2DCanvasPos;
 
    private ModelSetting modelSetting;
 
    public TextAsset mocFile;
    public Texture2D[] textureFiles;
    public TextAsset motionFile;
    public TextAsset poseFile;
    public TextAsset modelJson;
    public TextAsset physicsFile;
 
    private L2DPose Pose;
    private L2DPhysics physics;
 
    public bool isPause;
 
    void Start()
    {
        Live2D.init();
 
        modelSetting = new ModelSettingJson(modelJson.text);
 
        live2DModel = Live2DModelUnity.loadModel(mocFile.bytes);
 
        for (int i = 0; i < textureFiles.Length; i++)
        {
            live2DModel.setTexture(i, textureFiles[i]);
        }
 
        // Physics and pose are optional; they are loaded here and applied every frame while playing.
        if (physicsFile != null)
        {
            physics = L2DPhysics.load(physicsFile.bytes);
            physics.updateParam(live2DModel);
        }
 
        if (poseFile != null)
        {
            Pose = L2DPose.load(poseFile.bytes);
            Pose.updateParam(live2DModel);
        }
 
        float canvasWidth = live2DModel.getCanvasWidth();
        // Builds an orthographic projection over a square of canvas width with y inverted, since
        // bottom is canvasWidth and top is 0; a width of 1280 maps x 0..1280 and y 1280..0.
        live2DCanvasPos = Matrix4x4.Ortho(0, canvasWidth, canvasWidth, 0, -50.0f, 50.0f);
 
        motionMgr = new MotionQueueManager();
        motion = Live2DMotion.loadMotion(motionFile.bytes);
 
        isPause = false;
    }
 
    void OnRenderObject()
    {
        // Nothing is drawn until Start has loaded the model.
        if (live2DModel == null) return;
 
        live2DModel.setMatrix(transform.localToWorldMatrix * live2DCanvasPos);
 
        // 在编辑模式下静止时的显示
        if(!Application.isPlaying)
        {
            live2DModel.update();
            live2DModel.draw();
        }
        // 播放动画状态下的显示
        else
        {
            // Queues the same motion again each time the previous run ends, which makes it loop.
            if (motionMgr.isFinished())
            {
                motionMgr.startMotion(motion, false);
            }
 
            if (!isPause)
            {
                motionMgr.updateParam(live2DModel);
                if (physics != null) physics.updateParam(live2DModel);
                if (Pose != null) Pose.updateParam(live2DModel);
            }
 
            live2DModel.update();
            live2DModel.draw();
        }
    }
 
    public void Pause()
    {
 
    }
 
    // 停止动画播放 模型隐藏掉
    public void Stop()
    {
        gameObject.SetActive(false);
    }
 
    // 播放动画
    public void StartPlaying()
    {
        // Clears the pause flag so the next render pass applies motion, physics and pose again.
        isPause = false;
        gameObject.SetActive(true);
    }
}
