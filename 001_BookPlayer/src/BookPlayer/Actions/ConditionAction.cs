/*
 * Tests a counter's value or a property of the target node against the configured value and fires
 * Equal or Not_Equal. Scalar tests also fire Less or Greater. Vector properties count as equal
 * when the sum of absolute component differences is within radius. A configured counter takes
 * precedence over any property.
 */
using System.Collections;
using UnityEngine;

namespace BookPlayer.Actions
{
	public class ConditionAction: BaseAction
	{
		int intValue;
		float floatValue;
		int counterId;
		Vector3 vectorValue;
		float radius;
		string property;
		int object2id;

		public override void Initialize(Hashtable data)
		{
			base.Initialize(data);

			intValue = data.GetInt("int_value", 0);
			floatValue = data.GetFloat("float_value", 0f);
			vectorValue = data.Get<Vector3>("vector_value", Vector3.zero);
			counterId = data.GetInt("counter", -1);
			property = data.Get<string>("property", null);
			// At least 0.1, so vector tests always allow some tolerance.
			radius = Mathf.Max(data.GetFloat("radius", 0.1f), 0.1f);
			object2id = data.GetInt("object2", -1);

			//Unit conversion
			if(property == "rotation")	vectorValue = vectorValue * 180f / Mathf.PI;
			if(property == "position")	vectorValue.z = -vectorValue.z;
		}

		public override void Initialize(BaseAction action)
		{
			base.Initialize(action);

			ConditionAction conditionAction = action as ConditionAction;

			if(conditionAction != null)
			{
				intValue = conditionAction.intValue;
				floatValue = conditionAction.floatValue;
				counterId = conditionAction.counterId;
				property = conditionAction.property;
				radius = conditionAction.radius;
				object2id = conditionAction.object2id;
				vectorValue = conditionAction.vectorValue;
			}
		}

		public override void Start()
		{
			base.Start();

			if(counterId >= 0)
			{
				CounterAction otherAction = project.references[counterId] as CounterAction;

				if(otherAction != null)
				{
					int i = otherAction.Value;

					Compare(i);
				}
			}
			else if(targetNode != null)
			{
				switch(property)
				{
					case "currentFrame":
						if(targetNode.frameAnimationComponent != null)
						{
							// Adding one makes int_value 1-based against the animation's frame
							// index.
							Compare(targetNode.frameAnimationComponent.CurrentFrame + 1);
						}
						break;
					case "visible":
						if(targetNode.meshComponent != null && targetNode.meshComponent.VisibleInHierarchy)
						{
							InvokeRelations("Equal");
						}
						else
						{
							InvokeRelations("Not_Equal");
						}
						break;
					case "scale":
						Vector3 scaleVector = targetNode.transform.localScale;

						// Zeroing z on both sides leaves z out of the scale test; the stored value
						// stays zeroed for later runs.
						vectorValue.z = 0;
						scaleVector.z = 0;

						Compare(scaleVector);
						break;
					case "rotation":
						Vector3 rotationVector = targetNode.localRotation;
						// x and y are negated before comparing, while z is compared as read.
						Compare(new Vector3(-rotationVector.x, -rotationVector.y, rotationVector.z));
						break;
					case "position":
						Compare(targetNode.transform.localPosition);
						break;
					case "localPositionX":
						Compare(targetNode.transform.localPosition.x);
						break;
					case "localPositionY":
						Compare(targetNode.transform.localPosition.y);
						break;
					case "localPositionZ":
						Compare(targetNode.transform.localPosition.z);
						break;
					case "worldPositionX":
						Compare(targetNode.transform.position.x);
						break;
					case "worldPositionY":
						Compare(targetNode.transform.position.y);
						break;
					case "worldPositionZ":
						Compare(targetNode.transform.position.z);
						break;
					case "distance":
						var node = project.references[object2id] as BaseBehaviour;

						if(node != null && targetNode != null)
						{
							// World-space distance between the two objects, compared as a float
							// against float_value.
							Compare(Vector3.Distance(node.transform.position, targetNode.transform.position));
						}
						break;
					default:
						// An unknown property fires no relation.
						Debug.LogError("Unknown condition property: " + property);
						break;
				}
			}
		}

		/// <summary>
		/// Exact equality, so 2.0 against 2.0 fires only Equal, while 1.5 against 2.0 fires
		/// Not_Equal and Less.
		/// </summary>
		void Compare(float value)
		{
			if(value == floatValue)
			{
				InvokeRelations("Equal");
			}
			else
			{
				InvokeRelations("Not_Equal");
			}
			
			if(value < floatValue)
			{
				InvokeRelations("Less");
			}
			else if(value > floatValue)
			{
				InvokeRelations("Greater");
			}
		}
		
		void Compare(int value)
		{
			if(value == intValue)
			{
				InvokeRelations("Equal");
			}
			else
			{
				InvokeRelations("Not_Equal");
			}
			
			if(value < intValue)
			{
				InvokeRelations("Less");
			}
			else if(value > intValue)
			{
				InvokeRelations("Greater");
			}
		}

		void Compare(Vector3 vector)
		{
			// Example: (1,2,0) against (1.05,2,0) differs by 0.05, within the minimum radius of
			// 0.1, so Equal fires.
			float difference = Mathf.Abs(vector.x - vectorValue.x) +
							   Mathf.Abs(vector.y - vectorValue.y) +
							   Mathf.Abs(vector.z - vectorValue.z);

			if(difference <= radius)
			{
				InvokeRelations("Equal");
			}
			else
			{
				InvokeRelations("Not_Equal");
			}
		}
	}
}
