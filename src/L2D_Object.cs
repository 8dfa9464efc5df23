/*
 * Loads a Live2D model from an L2DData asset and draws it whenever a camera renders. Initialize
 * builds the model, its textures, optional physics and pose, all expressions, and the one motion
 * chosen by the index fields. Update watches the public motion and expression indices for outside
 * changes and reloads them. OnRenderObject restarts the looping motion, then applies motion,
 * expression, physics and pose to the model parameters before updating and drawing. Until
 * Initialize gets past its first check, the model stays null and nothing is drawn.
 */
using UnityEngine;
using System.Collections.Generic;
using live2d;
using live2d.framework;

public class L2D_Object : MonoBehaviour {

  private Live2DModelUnity live2DModel;
  private Live2DMotion motion;
  private MotionQueueManager motionMgr;

  private Matrix4x4 live2DCanvasPos;
  private ModelSetting modelSetting;
  public L2DData L2DData;

  public int motionIndex;
  /// <summary>
  /// These underscore fields hold the index last applied. Update compares them with the public
  /// fields to detect changes made from the Inspector or other code.
  /// </summary>
  private int _motionIndex;

  public int expressionIndex;
  private int _expressionIndex;

  public int poseIndex;
  private int _poseIndex;
  public int modelIndex;

  public int physicsIndex;

  private L2DPose Pose;

  private L2DPhysics physics;
  private L2DMotionManager expressionManager;

  public bool Loop = true;
  public bool isPause;

  private Dictionary<int, AMotion> expressions = new Dictionary<int, AMotion>();

  public void Initialize(L2DData nData) {
    // Empty moc bytes return at once, leaving the model null so OnRenderObject draws nothing.
    if (nData.L2D_MocBytes.Length <= 0) {
      return;
    }

    L2DData = nData;
    Debug.Log(L2DData.L2D_MocString);
    Debug.Log(L2DData.L2D_MocBytes.Length);
    Start();
    live2d.Live2D.init();
    modelSetting = new ModelSettingJson(L2DData.ModelFilePath[modelIndex].Text);
    Debug.Log("L2D Obj Start");
    live2DModel = live2d.Live2DModelUnity.loadModel(L2DData.L2D_MocBytes);

    expressionManager = new L2DMotionManager();

    // Selects immediate-mode mesh drawing, which matches the draw calls issued from
    // OnRenderObject.
    live2DModel.setRenderMode(Live2D.L2D_RENDER_DRAW_MESH_NOW);

    // Texture slot i receives the i-th picture entry.
    for (int i = 0; i < L2DData.PictureFilePath.Count; i++) {
      live2DModel.setTexture(i, L2DData.PictureFilePath[i].Texture);
    }

    if (L2DData.PhysicsFilePath.Count > 0) {
      // Binary data is preferred, with the text form used when the bytes are empty. Pose and
      // motion loading follow the same pattern.
      if (L2DData.PhysicsFilePath[physicsIndex].Bytes.Length > 0) {
        physics = L2DPhysics.load(L2DData.PhysicsFilePath[physicsIndex].Bytes);
      } else {
        physics = L2DPhysics.load(L2DData.PhysicsFilePath[physicsIndex].Text);
      }
      physics.updateParam(live2DModel);
    }


    expressions.Clear();
    // All expression files are loaded, keyed by list position, but only if the currently selected
    // one has bytes. Otherwise the dictionary stays empty and PlayExpression just stops
    // expressions.
    if (L2DData.ExpressionFilePath.Count > 0 && L2DData.ExpressionFilePath[expressionIndex].Bytes.Length > 0) {
      for (int i = 0; i < L2DData.ExpressionFilePath.Count; i++) {
        expressions.Add(i, L2DExpressionMotion.loadJson(L2DData.ExpressionFilePath[i].Bytes));
      }
    }

    if (L2DData.PoseFilePath.Count > 0) {
      if (L2DData.PoseFilePath[poseIndex].Bytes.Length > 0) {
        Pose = L2DPose.load(L2DData.PoseFilePath[poseIndex].Bytes);
      } else {
        Pose = L2DPose.load(L2DData.PoseFilePath[poseIndex].Text);
      }
      Pose.updateParam(live2DModel);
    }

    // Maps a 1280 by 1280 canvas with y pointing down and depth from -50 to 50. OnRenderObject
    // combines it with the object's transform.
    live2DCanvasPos = Matrix4x4.Ortho(0, 1280, 1280, 0, -50, 50);

    motionMgr = new MotionQueueManager();

    if (L2DData.MotionFilePath.Count > 0) {
      if (L2DData.MotionFilePath[motionIndex].Bytes.Length > 0) {
        motion = Live2DMotion.loadMotion(L2DData.MotionFilePath[motionIndex].Bytes);
      } else {
        motion = Live2DMotion.loadMotion(L2DData.MotionFilePath[motionIndex].Text);
      }
    }
    isPause = false;

    // Syncing the stored indices here keeps the first Update from reloading what was just loaded.
    _motionIndex = motionIndex;
    _poseIndex = poseIndex;
    _expressionIndex = expressionIndex;


  }

  public void SetLayer(int LayerIndex) {
    live2DModel.setLayer(LayerIndex);
  }
  void Update() {
    // A changed, in-range index stops the queue and loads the new motion from bytes. An
    // out-of-range one resets both indices to 0; for example, index 5 with three motions becomes
    // 0.
    if (motionIndex < L2DData.MotionFilePath.Count && _motionIndex != motionIndex) {
      motionMgr.stopAllMotions();
      motion = Live2DMotion.loadMotion(L2DData.MotionFilePath[motionIndex].Bytes);
      _motionIndex = motionIndex;
    } else if (motionIndex >= L2DData.MotionFilePath.Count) {
      _motionIndex = 0;
      motionIndex = 0;
    }

    // An expression change goes through RefreshData, which reloads the current motion as well.
    if (_expressionIndex != expressionIndex) {
      _expressionIndex = expressionIndex;
      RefreshData();

    }

  }

  public void RefreshData() {
    if (L2DData.MotionFilePath.Count > 0) {
      motion = Live2DMotion.loadMotion(L2DData.MotionFilePath[motionIndex].Bytes);
    }
    _motionIndex = motionIndex;

    PlayExpression(expressionIndex);
  }

  void Start() {

  }

  public void PlayExpression(int m_expressionIndex) {
    expressionIndex = m_expressionIndex;
    // Any index with no loaded expression, such as -1, stops all expressions instead of failing.
    if (!expressions.ContainsKey(expressionIndex)) {

      expressionManager.stopAllMotions();
      Debug.Log("Stop expression");
      return;
    }
    if (LAppDefine.DEBUG_LOG) {
      Debug.Log("Setting expression : " + expressionIndex);
    }
    AMotion expession = expressions[expressionIndex];

    expressionManager.startMotion(expession, false);
  }

  /// <summary>
  /// This only loads the motion. OnRenderObject starts it once the stopped queue reads as finished,
  /// and only when Loop is true.
  /// </summary>
  public void PlayMotion(int nMotionIndex) {
    motionIndex = nMotionIndex;
    motionMgr.stopAllMotions();
    if (L2DData.MotionFilePath.Count > 0) {
      motion = Live2DMotion.loadMotion(L2DData.MotionFilePath[motionIndex].Bytes);
    }
    _motionIndex = motionIndex;
  }

  void OnRenderObject() {
    if (live2DModel == null) {

      return;
    }

    // Multiplying by the transform lets moving or scaling the GameObject move the model.
    live2DModel.setMatrix(transform.localToWorldMatrix * live2DCanvasPos);

    // Outside play mode the model is drawn in its current pose with no motion, physics or pose
    // updates.
    if (!Application.isPlaying) {
      live2DModel.update();
      live2DModel.draw();
      return;
    }

    // Restarts the loaded motion each time the queue finishes, which is how looping works.
    if (motion != null && motionMgr.isFinished() && Loop) {
      motionMgr.startMotion(motion, false);
    }

    // Pausing freezes motion parameters only; expressions, physics and pose keep updating.
    if (!isPause) {
      motionMgr.updateParam(live2DModel);
    }

    if (expressionManager != null) {
      expressionManager.updateParam(live2DModel);
    }

    if (physics != null) {
      physics.updateParam(live2DModel);
    }

    if (Pose != null) {
      Pose.updateParam(live2DModel);
    }

    live2DModel.update();
    live2DModel.draw();
  }

  public void Pause() {
  }

  public void Stop() {
    // Deactivating the object stops Update and OnRenderObject, so the model is neither updated nor
    // drawn.
    gameObject.SetActive(false);
  }

  public void StartPlaying() {
    isPause = false;
    gameObject.SetActive(true);
  }
}
