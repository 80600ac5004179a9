/*
 * Fires balls in step with a cannon animation, pulls them down with strong extra force, and shows
 * a fading crack sprite where a ball lands. The private lists run parallel to balls, and crack
 * sprite i belongs to ball i.
 */
using System.Collections.Generic;
using ToolScripts;
using UnityEngine;

public class CannonScript : MonoBehaviour
{
  public AnimationScript cannonAnimation;
  public List<GameObject> balls;
  public List<SpriteRenderer> crackSprites;

  float _ballRadius;
  readonly List<Vector3> _ballsDefaultPositions = new List<Vector3>();
  readonly List<Rigidbody> _ballsRigidbodies = new List<Rigidbody>();
  readonly List<bool> _ballFired = new List<bool>();
  readonly List<float> _crackSpritesAnimSteps = new List<float>();
  readonly List<float> _ballsPreviousYPosition = new List<float>();
  void Awake()
  {
    for (int i = 0; i < crackSprites.Count; i++)
    {
      // A step of -1 marks a crack sprite as idle.
      _crackSpritesAnimSteps.Add(-1);
    }

    // The first ball's radius is used as the landing height for all balls.
    _ballRadius = balls[0].GetComponent<SphereCollider>().radius;
  }

  void Start()
  {
    foreach (var ball in balls)
    {
      Vector3 defaultPosition = ball.transform.position;
      _ballsDefaultPositions.Add(defaultPosition);
      _ballsPreviousYPosition.Add(defaultPosition.y);
      _ballsRigidbodies.Add(ball.GetComponent<Rigidbody>());
      _ballFired.Add(false);
    }
    // At animation step 0.45 the indexed ball is reset to its start position and launched at 3 up
    // plus 3 along its own forward.
    cannonAnimation.OnAnimationStep(.45f, (int index) => {
      GameObject ball = balls[index];
      Rigidbody ballRigidbody = ball.GetComponent<Rigidbody>();
      _ballFired[index] = true;
      ball.transform.position = _ballsDefaultPositions[index];
      ballRigidbody.velocity = Vector3.up * 3 + ball.transform.forward * 3;
    });
  }

  private void FixedUpdate() {
    for (int i = 0; i < _ballsRigidbodies.Count; i++)
    {
      if (_ballFired[i])
      {
        // Applies a large downward force every physics step, but only after a ball's first launch.
        _ballsRigidbodies[i].AddForce(Vector3.down * 9800);
      }
    }
  }

  void Update()
  {
    UpdateCrackSprites();
    for (int i = 0; i < balls.Count; i++)
    {
      Transform ballTransform = balls[i].transform;
      // A landing counts only when the ball crosses down through its radius height between frames
      // and sits within 0.3 of local x = 0.
      if (ballTransform.localPosition.y < _ballRadius && 
        _ballsPreviousYPosition[i] > _ballRadius && Mathf.Abs(ballTransform.localPosition.x) < .3f)
      {
        Vector3 crackSpritePosition = ballTransform.position;
        // Keeps the sprite's own height and takes only the ball's x and z.
        crackSpritePosition.y = crackSprites[i].transform.position.y;
        crackSprites[i].transform.position = crackSpritePosition;
        _crackSpritesAnimSteps[i] = 0;
      }
      _ballsPreviousYPosition[i] = ballTransform.localPosition.y;
    }
  }

  void UpdateCrackSprites()
  {
    for (int i = 0; i < crackSprites.Count; i++)
    {
      float previousStep = _crackSpritesAnimSteps[i];
      if (previousStep < 0 || previousStep >= 1)
        continue;

      // Advancing 0.75 per second, the fade lasts about 1.33 s.
      float step = Mathf.Clamp(previousStep + Time.deltaTime * .75f, 0, 1);
      SpriteRenderer crackSprite = crackSprites[i];
      Color crackSpriteColor = Color.white;
      // Step 0 gives alpha 2, step 0.5 gives 1 and step 1 gives 0; after that the step check above
      // skips the sprite.
      crackSpriteColor.a = 1f + Mathf.Lerp(1, -1, step);
      crackSprite.color = crackSpriteColor;
      _crackSpritesAnimSteps[i] = step;
    }
  }
}
