// Stand-in for UnityEngine.Transform (the engine is not here): the hierarchy and local and world placement.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space
	{
		World,
		Self
	}

	public partial class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		private Transform parentTransform;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		internal Transform()
		{
		}

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			if (parentTransform != null)
			{
				parentTransform.children.Remove(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			// Only world position and rotation are restored here, and localScale is left as it
			// was. Unity's SetParent with worldPositionStays also changes localScale so that the
			// world scale stays the same.
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
			}
			bool isActive = gameObject.activeInHierarchy;
			if (wasActive != isActive)
			{
				EngineLoop.ActivationChanged(gameObject, isActive);
			}
		}

		// Hangs a copy under its parent while Instantiate builds it, with no script messages.
		internal void SetParentQuiet(Transform newParent)
		{
			parentTransform = newParent;
			newParent.children.Add(this);
		}

		public Transform root
		{
			get { return parentTransform == null ? this : parentTransform.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}

		public Transform Find(string path)
		{
			Transform current = this;
			foreach (string part in path.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (!child.destroyed && child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string path)
		{
			return Find(path);
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRotation : parentTransform.rotation * localRotation; }
			set { localRotation = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 localEulerAngles
		{
			get { return localRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
				return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale(localScale, point);
			return parentTransform == null ? p : parentTransform.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 p = parentTransform == null ? point : parentTransform.InverseTransformPoint(point);
			p = Quaternion.Inverse(localRotation) * (p - localPosition);
			return new Vector3(Divide(p.x, localScale.x), Divide(p.y, localScale.y), Divide(p.z, localScale.z));
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			ApplyRotation(Quaternion.Euler(eulerAngles), relativeTo);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			ApplyRotation(Quaternion.AngleAxis(angle, axis), relativeTo);
		}

		private void ApplyRotation(Quaternion q, Space relativeTo)
		{
			if (relativeTo == Space.Self)
			{
				localRotation = localRotation * q;
			}
			else
			{
				rotation = q * rotation;
			}
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction != Vector3.zero)
			{
				rotation = Quaternion.LookRotation(direction, Vector3.up);
			}
		}
	}
}
