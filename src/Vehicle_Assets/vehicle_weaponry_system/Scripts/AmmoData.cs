using UnityEngine;

[System.Serializable]
public sealed class AmmoData {
    public RoundType RoundType;
    [Space(5f)]
    public float Damage;
    public float DamageRadius;
    public float ImpartedBlastImpulse;
    [Space(5f)]
    public float Speed; //meters/second
    [Space(5f)]
    public float Length; //meters
    public float Radius;
    [Space(5f)]
    public float BlastEffectRadius;
    public float BlastEffectTime;

    const float DirUVLengthConical = 0.2f;
    const float DirUVLengthFull = 0.45f;
    public int NumDivs = 3; //number of cross-sections along the lateral surface of the shell
    [Range( 0.1f, 0.9f )]
    public float ConicalLengthRatio = 0.45f; //ratio of the shell's total length, measured from base to tip (ie z) that is conical (beyond that the diameter is constant)

    public GameObject BlastParticlesPrefab;

    //generated in Init()
    [HideInInspector]
    public Vector3[] Vertices;
    [HideInInspector]
    public Vector2[] UVs;
    [HideInInspector]
    public int[] Indices;
    [HideInInspector]
    public int NumVertices;
    [HideInInspector]
    public int NumIndices;
    [HideInInspector]
    public int NumBlastVertices;
    [HideInInspector]
    public int NumBlastIndices;

    public void Init() {
        bool hasParticles = BlastParticlesPrefab != null; //particles instead of mesh blast

        Speed *= (1000f / (60f * 60f));
        Radius /= 1000f;

        NumVertices = 1 + NumDivs * 2/*conical and cylindrical sections*/;
        NumBlastVertices = hasParticles ? 0 : 12;
        Vertices = new Vector3[NumVertices + NumBlastVertices];
        UVs = new Vector2[NumVertices + NumBlastVertices];

        NumIndices = 3 /*vertices per triangle*/ * (NumDivs * 3 /*tris: 1 conical, 2 tubular*/);
        NumBlastIndices = hasParticles ? 0 : 18;
        Indices = new int[NumIndices + NumBlastIndices];

        Vertices[0] = Vector3.forward * Length;
        UVs[0] = new Vector2(0.5f, 0.5f);

        Quaternion rotZ = Quaternion.Euler(0f, 0f, 360f / NumDivs);
        Vector3 dirV = Vector3.up;
        float secLength = Length * (1f - ConicalLengthRatio);
        for (int n = 0; n < NumDivs; n++) {
            //store conical edge vertex
            int ni = 1 + n;
            Vertices[ni] = Vector3.forward * secLength + dirV * Radius;
            UVs[ni] = new Vector2(0.5f + dirV.x * DirUVLengthConical, 0.5f + dirV.y * DirUVLengthConical);

            //store base edge vertex
            ni += NumDivs;
            Vertices[ni] = dirV * Radius;
            UVs[ni] = new Vector2(0.5f + dirV.x * DirUVLengthFull, 0.5f + dirV.y * DirUVLengthFull);

            dirV = rotZ * dirV;
        }

        //blast mesh allotments for when there's no particle prefab
        if (!hasParticles) {
            //store blast geometry
            for (int axisN = 0, i = NumVertices; axisN < 3; axisN++) {
                Vector3 v1, v2;
                if (axisN < 2) {
                    v1 = Vector3.up;
                    v2 = axisN == 0? Vector3.right: Vector3.forward;
                }
                else { //axisN == 2
                    v1 = Vector3.forward;
                    v2 = Vector3.right;
                }

                Vertices[i] = (v1 - v2) * BlastEffectRadius;
                Vertices[i + 1] = (-v1 - v2) * BlastEffectRadius;
                Vertices[i + 2] = (-v1 + v2) * BlastEffectRadius;
                Vertices[i + 3] = (v1 + v2) * BlastEffectRadius;
                UVs[i] = new Vector2(0f, 1f);
                UVs[i + 1] = new Vector2(0f, 0f);
                UVs[i + 2] = new Vector2(1f, 0f);
                UVs[i + 3] = new Vector2(1f, 1f);

                i += 4;
            }
        }

        //store indices
        for (int n = 1, i = 0; n < NumDivs; n++) {
            //first, the conical tri
            Indices[i] = 0; Indices[i + 1] = n + 1; Indices[i + 2] = n;

            //then, the two sides of the tube, facing forward
            Indices[i + 3] = n; Indices[i + 4] = n + 1; Indices[i + 5] = n + NumDivs;
            Indices[i + 6] = n + 1; Indices[i + 7] = n + NumDivs + 1; Indices[i + 8] = n + NumDivs;

            i += 9;
        }
        //complete the loop in a different branch, in order not to use modulo operations
        {
            int n = NumDivs, i = (n - 1) * 9;

            //first, the conical tri
            Indices[i] = 0; Indices[i + 1] = 1; Indices[i + 2] = n;

            //then, the two sides of the tube, facing forward
            Indices[i + 3] = n + n; Indices[i + 4] = n; Indices[i + 5] = 1;
            Indices[i + 6] = 1; Indices[i + 7] = n + 1; Indices[i + 8] = n + n;
        }

        if (!hasParticles) {
            for (int axisN = 0, i = NumVertices, vi = NumIndices; axisN < 3; axisN++) {
                Indices[vi] = i; Indices[vi + 1] = i + 2; Indices[vi + 2] = i + 1;
                Indices[vi + 3] = i; Indices[vi + 4] = i + 3; Indices[vi + 5] = i + 2;

                i += 4;
                vi += 6;
            }
        }
    }//Init()
}
