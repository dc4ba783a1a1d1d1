using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A 2D rope of spring-jointed nodes between this transform (node 0) and attachedObject (the last
/// node), drawn with a LineRenderer.
/// </summary>
[ExecuteInEditMode]
public class SeldeTorRope2D : MonoBehaviour {
  public const string PLAYER_ROPE_LAYER = "PlayerRope";
  public const string ENEMY_ROPE_LAYER = "EnemyRope";
  public const string TUTORIAL_ROPE_LAYER = "TutorialPlayer";
  
  /// <summary>
  /// ropeNodeCount is clamped to 0..MAX_NODES in SetupRope.
  /// </summary>
  private const int MAX_NODES = 20;
  
  public int            ropeNodeCount = 10;
  public float          ropeLength = 2.0f;
  public float          ropeNodeSize = 0.05f;
  public float          ropeNodeMass = 0.1f;
  public float          ropeNodeDrag = 5;
  public float          springDistance = 1.0f;
  public float          springFrequency = 10.0f;
  public float          springDamping = 0;
  public Color          startColor = Color.white;
  public Color          endColor = Color.white;
  public float          startWidth = 1.0f;
  public float          endWidth = 1.0f;
  public float          ropeTextureScaleX = 1.0f;
  public GameObject     attachedObject = null;
  public Vector3        attachedObjectOffset = Vector3.zero;
  public bool           addColliderChildComponent = false;
  
  public bool           updateRope = false; // for testing during edit mode so I don't have to mess around recreating everything over and over.
  
  GameObject[]          nodes = null;
  SpringJoint2D[]       joints = null;
  Rigidbody2D[]         rigidbodies = null;
  SpringJoint2D         springjoint = null;
  Vector3               orig_attached_object_pos;
  Vector3               orig_attached_object_rot;
  GameObject            prevAttachedObject = null;
  LineRenderer 	        linerenderer = null;
  float			        currentRopeLength = 0;
  List<GameObject>      dummyObjs = new List<GameObject>(); // used to add objects to the layers so the rope can collide with destructibles.
  bool			detached = false;
  Bounds		cameraBounds = new Bounds();
  
  void Awake() {
    linerenderer = gameObject.GetComponent(typeof(LineRenderer)) as LineRenderer;
    
    SaveAttachedObjectPosition();
    
    // Builds the rope on the first Update of play mode.
    updateRope = true;
  }
  
  void Start() {
    SeldeTorCamera c = FindObjectOfType(typeof(SeldeTorCamera)) as SeldeTorCamera;
    
    Camera ropeCamera = NGUITools.FindCameraForLayer(gameObject.layer);
    // Uses the game camera's bounds when that camera renders this layer; otherwise estimates the
    // bounds from the screen size.
    if(c != null && c.camera == ropeCamera) {
      cameraBounds = c.CameraBounds;
    }
    else if(ropeCamera != null) {
      Vector2 size = new Vector2(-Screen.width * 0.5f, -Screen.height);
      Vector2 size2 = new Vector2(+Screen.width * 0.5f, +Screen.height);
      
      Vector3 s = ropeCamera.ScreenToWorldPoint(size);
      Vector3 s2 = ropeCamera.ScreenToWorldPoint(size2);
      
      cameraBounds = new Bounds(s + (s2 - s) * 0.5f, s2 - s);
    }
  }
  
  void OnReset() {
    SetupRope(true);
  }
  
  void Update() {
    // because we can change the game objects attached to the rope, we need to check change
    // them to the correct new ones.
    bool force = false;
    // A new attachedObject forces a full rebuild, but only if updateRope is set for that frame.
    if (attachedObject != null && prevAttachedObject != attachedObject) {
      force = true;
      prevAttachedObject = attachedObject;
    }
    
    if (Application.isPlaying && updateRope) {
      updateRope = false;
      SetupRope(force);
    }
    
    UpdateAttachedNodes();
    UpdateRope();
    
    // A detached rope is destroyed once no node is inside the camera bounds.
    if(detached) {
      // Destroy the rope when it is no longer within the camera bounds.
      bool destroyRope = true;
      
      if(nodes != null) {
        foreach(GameObject node in nodes) {
          if(node != null) {
            Vector3 p = node.transform.position;
            if( p.x >= cameraBounds.min.x && 
                p.x <= cameraBounds.max.x &&
                p.y >= cameraBounds.min.y && 
                p.y <= cameraBounds.max.y) {
              destroyRope = false;
              break;
            }
          }
        }
      }
      
      if(destroyRope) {
        // Destroys only this component; OnDestroy then removes the nodes and dummy objects.
        Destroy(this);
      }
    }
  }
  
  // must be done in update so we can interpolate
  void UpdateAttachedNodes() {
    if (nodes != null) {
      if (attachedObject != null && nodes.Length > 1 && nodes[nodes.Length - 1] != null) {
        // The last node is pinned to the attached object, and node 0 to this transform, every
        // frame.
        nodes[nodes.Length - 1].transform.position = attachedObject.transform.TransformPoint(attachedObjectOffset);
      }
      
      if (nodes.Length > 0 && nodes[0] != null) {
        nodes[0].transform.position = transform.position;
      }
    }
  }
  
  void SetupRope(bool forceRecreate) {
    if (ropeNodeCount < 0) {
      ropeNodeCount = 0;
    }
    else if (ropeNodeCount > MAX_NODES) {
      ropeNodeCount = MAX_NODES;
    }
    
    // Rebuilds when forced, when there are no nodes, or when the node count has changed.
    if (forceRecreate || nodes == null || nodes.Length != ropeNodeCount) {
      // destroy our spring first because we are going to destroy all of our nodes, so we need to destroy
      // this before it has the chance to try to find things we delete.
      if (springjoint != null) {
        // Destroys the spring first so it cannot reach nodes that are about to be destroyed.
        Destroy(springjoint);
        springjoint = null;
      }
      
      // destroy all of the joints in our array
      if (joints != null) {
        foreach (SpringJoint2D joint in joints) {
          Destroy(joint);
        }
        joints = null;
      }
      
      // destroy all of the rigidbodies in our array
      if (rigidbodies != null) {
        foreach (Rigidbody2D rb in rigidbodies) {
          Destroy(rb);
        }
        rigidbodies = null;
      }
      
      // destroy all of the nodes in our array
      if (nodes != null) {
        foreach (GameObject node in nodes) {
          Destroy(node);
        }
        nodes = null;
      }
      
      // just to be sure.  if anything leaks, we don't want to fill up the scene with extra objects
      DeleteRopeNodes();
      
      if (ropeNodeCount > 0) {
        float length = ropeLength;
        SeldeTorObject parent = (transform.gameObject.GetComponent(typeof(SeldeTorObject)) as SeldeTorObject);
        
        // allocate stuffs
        nodes = new GameObject[ropeNodeCount];
        joints = new SpringJoint2D[ropeNodeCount];
        rigidbodies = new Rigidbody2D[ropeNodeCount];
        
        Vector3 end;
        Vector3 step;
        GameObject attached = attachedObject;
        // With an attached object, the length is the saved distance to it, but the rope is laid
        // straight down in world space rather than along that direction.
        if(attached != null) {
          end = orig_attached_object_pos;
          step = end - transform.position; // subtact the position of the player to have the rope follow them, otherwise, it goes where it goes
          length = step.magnitude;
          end = transform.position + new Vector3(0, -length, 0);
          step = end - transform.position;
        }
        else {
          // calculate the end and the step
          step = transform.TransformDirection(new Vector3(0, -length, 0));
          end = transform.position + step;
        }
        Vector3 stepSize = step;
        if (ropeNodeCount > 1) {
          // Nodes span the full step, so the first sits at the start and the last at the end; e.g.
          // length 2 with 5 nodes gives 0.5 between nodes.
          stepSize /= (ropeNodeCount - 1);
        }
        
        for (int i = 0; i < ropeNodeCount; ++i) {
          // NODE
          nodes[i] = new GameObject();
          Destroy (nodes[i].renderer);
          nodes[i].name = "RopeNode_" + i;
          nodes[i].transform.parent = transform;
          nodes[i].transform.localScale = new Vector3(ropeNodeSize, ropeNodeSize, ropeNodeSize);
          // The node layer follows the owner's side so the rope collides like its owner; other
          // layers keep the default.
          if(gameObject.layer == LayerMask.NameToLayer("Player") ||
             gameObject.layer == LayerMask.NameToLayer("PlayerProjectile") ||
             gameObject.layer == LayerMask.NameToLayer("PlayerObstacle") ||
             gameObject.layer == LayerMask.NameToLayer("PlayerExplosion")) {
            nodes[i].layer = LayerMask.NameToLayer(PLAYER_ROPE_LAYER);
          }
          else if(gameObject.layer == LayerMask.NameToLayer("Enemy") ||
                  gameObject.layer == LayerMask.NameToLayer("EnemyProjectile") ||
                  gameObject.layer == LayerMask.NameToLayer("EnemyObstacle") ||
                  gameObject.layer == LayerMask.NameToLayer("EnemyExplosion")) {
            nodes[i].layer = LayerMask.NameToLayer(ENEMY_ROPE_LAYER);
          }
          else if(LayerMask.LayerToName(gameObject.layer).StartsWith("Tutorial")) {
            nodes[i].layer = LayerMask.NameToLayer(TUTORIAL_ROPE_LAYER);
          }
          CircleCollider2D col = nodes[i].AddComponent(typeof(CircleCollider2D)) as CircleCollider2D;
          Rigidbody2D rb = nodes[i].AddComponent(typeof(Rigidbody2D)) as Rigidbody2D;
          rigidbodies[i] = rb;
          // Mass is clamped to a tiny positive value because a Rigidbody2D mass cannot be zero.
          rb.mass = ropeNodeMass <= 0 ? .00001f : ropeNodeMass;
          rb.drag = ropeNodeDrag;
          rb.isKinematic = true;
          
          // set the nodes position to a pre-calculated spot
          nodes[i].transform.position = transform.position + (ropeNodeCount > 1 ? (stepSize * i) : new Vector3(0, 0, 0));
          
          // JOINT
          if (i > 0) {
            SpringJoint2D spring = nodes[i].AddComponent(typeof(SpringJoint2D)) as SpringJoint2D;
            joints[i] = spring;
            spring.anchor = Vector3.zero;
            spring.connectedBody = nodes[i - 1].rigidbody2D; // attach it to the last one
            // Anchors each spring at the previous node's position, in this node's local space.
            spring.anchor = spring.transform.InverseTransformPoint(nodes[i - 1].transform.position);
            spring.dampingRatio = springDamping;
            spring.distance = springDistance;
            spring.frequency = springFrequency;
          }
          
          // make the dynamic nodes dynamic
          rb.isKinematic = i == 0;
          
          // add an extra component to the rope so we can pass along to the owner's parent objects
          if(parent != null && addColliderChildComponent) {
            SeldeTorColliderChild childComponent = nodes[i].AddComponent(typeof(SeldeTorColliderChild)) as SeldeTorColliderChild;
            childComponent.colliderParent = parent;
          }
        }
      }
    }
    
    SetupRopeAngle();
    SetupLineRenderer();
  }
  
  void SetupRopeAngle() {
    GameObject attached = attachedObject;
    float length = ropeLength;
    
    // calculate the end and the step so we orient the nodes the way we want them
    Vector3 end;
    Vector3 step;
    if(attached != null) {
      end = orig_attached_object_pos;
      step = end - transform.position; // subtact the position of the player to have the rope follow them, otherwise, it goes where it goes
      length = step.magnitude;
      
      // Moves the attached object to the saved position while the nodes are laid out, then
      // restores it below.
      attached.transform.position = end;
    }
    else {
      step = transform.TransformDirection(new Vector3(0, -length, 0));
      end = transform.position + step;
    }
    
    // for each node, calculate the position to keep the rope in a straight line through the level when it starts
    for (int i = 0; i < ropeNodeCount; ++i) {
      // set the nodes position to a pre-calculated spot
      nodes[i].transform.position = transform.position + (ropeNodeCount > 1 ? (step * ((float)i / (ropeNodeCount - 1))) : Vector3.zero);
    }
    
    // restore the attached object's original position and rotation
    if (attached) {
      attached.transform.position = orig_attached_object_pos;
      attached.transform.eulerAngles = orig_attached_object_rot;
    }
  }
  
  void UpdateRope() {
    if (nodes != null) {
      // Stops one before the last node, so the last node's joint and body never get refreshed
      // here.
      for (int i = 0; nodes != null && i < nodes.Length - 1; ++i) {
        // manually update all the springjoints since they do not update themselves
        SpringJoint2D joint = joints[i];
        if (joint != null) {
          joint.dampingRatio = springDamping;
          joint.distance = springDistance;
          joint.frequency = springFrequency;
        }
        
        // manually update all the rigidbodies since they can not update themselves
        Rigidbody2D rb = rigidbodies[i];
        if(rb) {
          rb.mass = ropeNodeMass <= 0 ? .00001f : ropeNodeMass;
          rb.drag = ropeNodeDrag;
        }
      }
    }
    
    UpdateLineRenderer();
  }
  
  void SetupLineRenderer() {
    if (linerenderer != null) {
      linerenderer.useWorldSpace = true;
      linerenderer.SetColors(startColor, endColor);
      linerenderer.SetWidth(startWidth, endWidth);
    }
  }
  
  void UpdateLineRenderer() {
    if (nodes == null || linerenderer == null) {
      return;
    }
    
    // One line vertex for each node, in node order.
    linerenderer.SetVertexCount(nodes.Length);
    
    currentRopeLength = 0;
    
    Vector3 last = new Vector3(); // used to calculate length
    for (int i = 0; i < nodes.Length; ++i) {
      // retrieve the position so we can only do it once.  The position probably gets calculated internally
      // so this should be significantly faster than calling it 3 more times for x, y, and z.
      Vector3 cur = nodes[i].transform.position;
      
      // set the postion of the point on the rope to that of the corresponding game object
      linerenderer.SetPosition(i, cur);
      
      // calculate length
      if (i > 0) {
        currentRopeLength += (cur - last).magnitude;
      }
      
      last = cur;
    }
    
    if (Application.isPlaying && linerenderer.material != null) {
      // Tiles the texture by the measured length so it keeps its scale as the rope stretches; e.g.
      // 3 units long at scale 2 gives 6 repeats.
      linerenderer.material.mainTextureScale = new Vector2(currentRopeLength * ropeTextureScaleX, 1);
    }
  }
  
  void OnApplicationQuit() {
    // destroy our spring first because we are going to destroy all of our nodes, so we need to destroy
    // this before it has the chance to try to find things we delete.
    if (springjoint != null) {
      Destroy(springjoint);
      springjoint = null;
    }
    
    DeleteRopeNodes();
  }
  
  void OnDestroy() {
    // Skipped in edit mode because Destroy cannot be used there.
    if (Application.isPlaying) {
      // destroy our spring first because we are going to destroy all of our nodes, so we need to destroy
      // this before it has the chance to try to find things we delete.
      if (springjoint != null) {
        Destroy(springjoint);
        springjoint = null;
      }
      
      DeleteRopeNodes();
      
      //destroy the dummy objectsused to adapt for destructibles
      foreach(GameObject obj in dummyObjs){
	    if (obj != null) {
      	 Destroy(obj);
      	}
      }
      
    }
  }
  
  void SaveAttachedObjectPosition() {
    GameObject attached = attachedObject;
    if(attached != null) {
      orig_attached_object_pos = attached.transform.position;
      orig_attached_object_rot = attached.transform.eulerAngles;
    }
  }
  
  // destroy all the nodes.  This must be done at the beginning of destroy, because it will
  // destroy all of the nodes, then Unity will attempt to destroy them again after this object
  // starts being destroyed.  This will cause Unity to output a ton of error messages.
  void DeleteRopeNodes() {
    // Collects the nodes first so the child list is not changed while it is being iterated.
    List<GameObject> nodesToDelete = new List<GameObject>();
    foreach(Transform child in transform) {
      if (child.name.StartsWith("RopeNode_")) {
        nodesToDelete.Add(child.gameObject);
      }
    }
    
    foreach (GameObject node in nodesToDelete) {
      if (node != null) {
        Destroy(node);
      }
    }
  }
  
  public GameObject GetRopeNode(int nodeIndex) {
    if(nodes != null && nodeIndex >= 0 && nodeIndex < nodes.Length) {
      return nodes[nodeIndex];
    }
    
    return null;
  }
  
  // Slowly detach it from the game by attaching the first and last nodes to two dummy free floating rigidbody2ds.
  // When they are off screen, destroy this object, because it doesn't need to be there any longer.
  public void Detach() {
    // Runs only when this object has no Rigidbody2D of its own.
    if(rigidbody2D == null) {
      GameObject dummy1 = new GameObject();
      dummy1.name = "RopeDummyNode1";
      // The dummies go on the tutorial rope layer in tutorials and on TransparentFX otherwise.
      int ropeLayer = LayerMask.NameToLayer(LayerMask.LayerToName(gameObject.layer).StartsWith("Tutorial") ? TUTORIAL_ROPE_LAYER : "TransparentFX");
      dummy1.layer = ropeLayer;
      Rigidbody2D body1 = dummy1.AddComponent(typeof(Rigidbody2D)) as Rigidbody2D;
      body1.mass = 10;
      
      // The clone copies dummy1's layer and its Rigidbody2D of mass 10.
      GameObject dummy2 = UnityEngine.Object.Instantiate(dummy1) as GameObject;
      dummy2.name = "RopeDummyNode2";
      
      dummy1.transform.position = gameObject.transform.position;
      
      if(attachedObject != null) {
        // Without an attached object, dummy2 keeps the clone's position.
        dummy2.transform.position = attachedObject.transform.TransformPoint(attachedObjectOffset);
      }
      
      // The rope now follows dummy1, and its last node now follows dummy2.
      transform.parent = dummy1.transform;
      attachedObject = dummy2;
      
      SLOTGame.SetLayerRecursive(gameObject, ropeLayer); // need to set all the children so they can detect layers
      
      // Both dummies are destroyed with this component.
      dummyObjs.Add(dummy1);
      dummyObjs.Add(dummy2);
      
      detached = true;
    }
  }
}
