using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads assets from Resources. Missing art gives a blank placeholder named after the path, of the kind the callers
/// take from that folder: a texture for the map and chest textures, else a prefab (a blank object; a ship's holds its
/// picture and crew spots, a crew's the parts a crew prefab carries, a weapon's its weapon and a shot's its body).
/// </summary>
public class SLOTResourceManager : SLOTGameSingleton<SLOTResourceManager>
{
	private const float SHOT_RADIUS = 0.25f;

	private Dictionary<string, Object> mPlaceholders = new Dictionary<string, Object>();
	private GameObject mPrefabRoot;

	public Object LoadResource(string path)
	{
		Object asset = Resources.Load(path);
		if (asset == null && (!mPlaceholders.TryGetValue(path, out asset) || asset == null))
		{
			asset = mPlaceholders[path] = MakePlaceholder(path);
		}
		return asset;
	}

	/// <summary>Placeholder prefabs sit under an inactive object of the manager's, out of the scene as assets are.</summary>
	private Object MakePlaceholder(string path)
	{
		if (path.StartsWith("UI/Map") || path.StartsWith("Props/GachaChest/"))
		{
			return new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = path };
		}
		if (mPrefabRoot == null)
		{
			mPrefabRoot = new GameObject("Placeholders");
			mPrefabRoot.SetActive(false);
			mPrefabRoot.transform.parent = transform;
		}
		GameObject prefab = new GameObject(path);
		prefab.transform.parent = mPrefabRoot.transform;
		// A ship's UI prefab holds the ship's picture, which the screens tint, and its crew spots, each with the sprite
		// of the crew member standing there.
		if (ShipDataManager.Instance.GetDatabase().Exists(ship => "UI/" + ship.UIPrefabName == path))
		{
			prefab.AddChild("Texture_Ship", Vector3.zero).AddComponent<UITexture>();
			GameObject nodes = prefab.AddChild("Nodes", Vector3.zero);
			for (int i = 1; i <= CrewData.CREW_SIZE; i++)
			{
				GameObject spot = nodes.AddChild("Button_Postion_" + i + "_CrewMate", new Vector3(100 * i, 0, 0));
				spot.AddChild("Sprite", Vector3.zero).AddComponent<UISprite>();
			}
		}
		// A crew prefab is an animated body with its attach points, aim root and touch control, a 2D collider
		// round its body and collision effects.
		if (path.StartsWith("Crews/"))
		{
			prefab.AddChild("Model", Vector3.zero).AddComponent<Animator>();
			prefab.AddChild("TopUIAttachPoint", new Vector3(0, SeldeTorCharacter.CHARACTER_HEIGHT, 0));
			prefab.AddChild("BottomUIAttachPoint", Vector3.zero);
			prefab.AddChild("IndicatorRotationRoot", Vector3.zero);
			prefab.AddChild("TouchControl", Vector3.zero).AddComponent<SeldeTorCharacterTouchControl>();
			CircleCollider2D body = prefab.AddComponent<CircleCollider2D>();
			body.center = new Vector2(0, SeldeTorCharacter.CHARACTER_HEIGHT / 2);
			body.radius = SeldeTorCharacter.CHARACTER_HEIGHT / 2;
			prefab.AddComponent<SeldeTorFXOnCollision>();
			// It stands on its deck: with no ground to land on, its body is kinematic.
			prefab.AddComponent<Rigidbody2D>().isKinematic = true;
		}
		// A weapon prefab holds the weapon and the shot it fires by default; a shot is a small body with a 2D collider.
		if (path.StartsWith("Weapon/"))
		{
			prefab.AddComponent<SeldeTorWeapon>().defaultProjectilePrefab = LoadResource("Projectiles/") as GameObject;
		}
		if (path.StartsWith("Projectiles/"))
		{
			prefab.AddComponent<Rigidbody2D>();
			prefab.AddComponent<CircleCollider2D>().radius = SHOT_RADIUS;
			prefab.AddComponent<SeldeTorProjectile>();
		}
		return prefab;
	}
}
