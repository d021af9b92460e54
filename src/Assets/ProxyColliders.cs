using UnityEngine;

public class ProxyColliders : MonoBehaviour
{
    public static readonly string FuncNameOnOutOfProxyParent = "OnOutOfProxyParent";

    #region Utility subobjects
    public enum TypeProxyLink
    {
        LocalRotation,          // the rotation of a proxy transf will be taken in local after copying the one of its linked transf in local
        WorldRotation,          // same as before but for world
        LocalPosition,          // the position of a proxy transf will be taken in local after copying the one of its linked transf in local
        WorldPosition,          // same as before but for world
        LocalRotPos,            // both local rotation and local position will be copied in local
        WorldRotPos,            // both world rotation and world position will be copied in world
        DisableOnly,            // no copying but the proxy transf becomes disabled when its linked transf is disabled (but not when wrecked)
    }
    [System.Serializable]
    public sealed class ProxyLink
    {
        public string NameLinked;
        public Transform CollTrans;
        public TypeProxyLink TypeLink;
        [HideInInspector]
        public Transform LinkedTrans;


        public void Init(Transform source)
        {
            string[] splitted = NameLinked.Split(Useful.SeparatorSemicolon, System.StringSplitOptions.RemoveEmptyEntries);

            foreach (string nameLinked in splitted)
            {
                LinkedTrans = source.Find(nameLinked);

                if (LinkedTrans != null)
                {
                    break;
                }
            }

            if (LinkedTrans != null)
            {
                Refresh();
            }
            else // not used
            {
                Disable();
            }
        }
        public void Refresh()
        {
            if (!CollTrans.gameObject.activeSelf)
            {
                return;
            }

            switch (TypeLink)
            {
                case TypeProxyLink.LocalRotation:
                    CollTrans.localRotation = LinkedTrans.localRotation;
                    break;
                case TypeProxyLink.WorldRotation:
                    CollTrans.rotation = LinkedTrans.rotation;
                    break;
                case TypeProxyLink.LocalPosition:
                    CollTrans.localPosition = LinkedTrans.localPosition;
                    break;
                case TypeProxyLink.WorldPosition:
                    CollTrans.position = LinkedTrans.position;
                    break;
                case TypeProxyLink.LocalRotPos:
                    CollTrans.localRotation = LinkedTrans.localRotation;
                    CollTrans.localPosition = LinkedTrans.localPosition;
                    break;
                case TypeProxyLink.WorldRotPos:
                    CollTrans.rotation = LinkedTrans.rotation;
                    CollTrans.position = LinkedTrans.position;
                    break;
                case TypeProxyLink.DisableOnly:
                    if (!LinkedTrans.gameObject.activeSelf)
                    {
                        CollTrans.gameObject.SetActive(false);
                    }
                    break;
            }
        }
        public void Disable(bool whenLinkedIsWrecked = false)
        {
            if (whenLinkedIsWrecked)
            {
                if (CollTrans.gameObject.activeSelf && (LinkedTrans == null || LinkedTrans.gameObject.layer == Useful.WrecksLayer))
                {
                    CollTrans.gameObject.SetActive(false);
                }
            }
            else
            {
                CollTrans.gameObject.SetActive(false);
            }
        }
    }
    public enum ExtraPivotType
    {
        CargoBay
    }
    [System.Serializable]
    public sealed class ExtraPivot
    {
        public ExtraPivotType PivotType;
        public Transform Pivot;
    }
    #endregion

    #region Public data
    public string NameMainLinkedTrans;

    [HideInInspector]
    public Transform MainLinkedTrans;

    [Space(5f)]
    public ProxyLink[] ProxyLinks;

    [Space(5f)]
    public ExtraPivot[] ExtraPivots;

    [Space(5f)]
    public BoxCollider[] Occluders;


    public Rigidbody OwnRigid { get; private set; }
    public Rigidbody LinkedRigid { get; private set; }
    public CargoBay LinkedCargoBay { get { return LinkedRigid.GetComponent<CargoBay>(); } }
    public bool IsDisabledByDamage { get; private set; }
    private bool IsParentedToAnotherProxy
    {
        get
        {
            return OwnRigid == null;
        }
    }
    #endregion

    #region Private data
    private Useful.EventReceivers evReceiver;
    private Vector3 latestOffset;
    #endregion

    #region Main public methods
    public void Init(Transform source, string name)
    {
        // we cannot disable the collider itself because it has to be enabled to get
        // effects of other colliders, so instead of it we disable its gameObject
        this.name = name;

        MainLinkedTrans = source.Find(NameMainLinkedTrans);

        transform.position = MainLinkedTrans.position;
        transform.rotation = MainLinkedTrans.rotation;

        OwnRigid = GetComponent<Rigidbody>();
        LinkedRigid = source.GetComponent<Rigidbody>();

        foreach (ProxyLink proxyLink in ProxyLinks)
        {
            proxyLink.Init(source);
        }

        evReceiver = Useful.UseFollowCams.AddEventReceiver(2, gameObject, "OnWorldRepositioned");
    }
    private void OnDestroy()
    {
        Useful.UseFollowCams.RemoveEventReceiver(2, evReceiver);
    }
    public void ParentUnparentToAnotherProxy(ProxyColliders otherProxy)
    {
        // when the MainLinkedTrans gets reparented to another Proxy
        // ('otherProxy' can be empty so that the real link gets unparented), the
        // proxy gets repositioned "statically" so it has to stop kinematic checks
        if (otherProxy != null)
        {
            if (!IsParentedToAnotherProxy)
            {
                Destroy(OwnRigid);
                OwnRigid = null;
            }

            transform.parent = otherProxy.transform;
        }
        else
        {
            transform.parent = null;

            // it is no longer parented to another proxy, so it gets back its Rigidbody
            if (IsParentedToAnotherProxy)
            {
                OwnRigid = gameObject.AddComponent<Rigidbody>();
                OwnRigid.isKinematic = true;
                OwnRigid.useGravity = false;
                OwnRigid.interpolation = RigidbodyInterpolation.Interpolate;
                OwnRigid.collisionDetectionMode = CollisionDetectionMode.Discrete;
            }
        }
    }
    public void Refresh(float dt)
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        if (!IsParentedToAnotherProxy)
        {
            latestOffset = LinkedRigid.velocity * dt;

            OwnRigid.MovePosition(MainLinkedTrans.position + latestOffset);
            OwnRigid.MoveRotation(MainLinkedTrans.rotation);
        }

        foreach (ProxyLink proxyLink in ProxyLinks)
        {
            proxyLink.Refresh();
        }
    }
    #endregion // Main public methods

    #region Private methods
    private void OnWorldRepositioned(Vector3 deltaVector)
    {
        if (!IsParentedToAnotherProxy)
        {
            OwnRigid.position -= deltaVector;
            OwnRigid.MovePosition(MainLinkedTrans.position + latestOffset);
        }
    }
    #endregion // Private methods
    
    #region Utility methods
    public ProxyLink FindProxyLink(Transform linkedTrans, bool disable = false)
    {
        ProxyLink proxyLink = System.Array.Find(ProxyLinks, (ProxyLink pl) => { return pl.LinkedTrans == linkedTrans; });

        if (disable && (proxyLink != null))
        {
            proxyLink.Disable();
        }

        return proxyLink;
    }
    public Transform FindExtraPivot(ExtraPivotType pivotType)
    {
        ExtraPivot extraPivot = System.Array.Find(ExtraPivots, (ExtraPivot ep) => { return ep.PivotType == pivotType; });

        return (extraPivot != null) ? extraPivot.Pivot : null;
    }

    public void DisableWreckedComponents()
    {
        if (IsDisabledByDamage) // damaged component disable them all already
        {
            return;
        }

        foreach (ProxyLink proxyLink in ProxyLinks)
        {
            proxyLink.Disable(true);
        }
    }
    public void DisableWhenDamaged()
    {
        if (!IsDisabledByDamage)
        {
            IsDisabledByDamage = true;
            gameObject.SetActive(false);
        }
    }
    #endregion // Utility methods
}
