/*
 * Keyboard input drives a test character and its Animator: W walks forward, A and D turn, S
 * triggers the Entrance state, and Space plays an attack that alternates sides. While an attack
 * runs, movement and new attacks stop until a coroutine clears the flag after attackDuration
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SiegeBruteTestController : MonoBehaviour
{
	public Animator animator    = null;
	public float walkSpeed      = 0f;
	public float turnSpeed      = 0f;
	public float attackDuration = 0f;

	private bool walking        = false;
	private bool attacking      = false;
	private float turnDir       = 0f;
	private float attackSide    = 1f;

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.W))
		{
			walking = true;
			animator.SetBool("Walk", true);
		}
		else if (Input.GetKeyUp(KeyCode.W))
		{
			walking = false;
			animator.SetBool("Walk", false);
		}

		if (Input.GetKeyDown(KeyCode.A))
		{
			// turnDir counts the held turn keys, -1 for A and +1 for D, so holding both gives 0
			// and no turn.
			turnDir -= 1f;
		}
		else if (Input.GetKeyUp(KeyCode.A))
		{
			turnDir += 1f;
		}
		if (Input.GetKeyDown(KeyCode.D))
		{
			turnDir += 1f;
		}
		else if (Input.GetKeyUp(KeyCode.D))
		{
			turnDir -= 1f;
		}

		if (Input.GetKeyDown(KeyCode.S))
		{
			animator.SetTrigger("Entrance");
		}

		// Key presses and releases are still tracked during an attack, so walking and turning pick
		// up correctly afterward.
		if (!attacking)
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				// attackSide starts at 1, so the first attack sends -1 and later ones alternate
				// between 1 and -1.
				attackSide *= -1f;
				animator.SetFloat("AttackSide", attackSide);
				animator.SetTrigger("Attack");
				attacking = true;
				StartCoroutine(ResetAttacking());
			}

			if (walking)
			{
				transform.position += transform.forward * walkSpeed * Time.deltaTime;
			}

			if (turnDir > 0.1f || turnDir < -0.1f)
			{
				transform.Rotate(Vector3.up * turnSpeed * Time.deltaTime * turnDir);
			}
		}
	}

	private IEnumerator ResetAttacking()
	{
		yield return new WaitForSeconds(attackDuration);
		attacking = false;
	}
}
