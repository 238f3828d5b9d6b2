namespace MeldeTro.Application.Editor;

/// <summary>
/// 演出调节草稿中的单个骨骼姿态增量。
/// </summary>
/// <param name="BoneName">骨骼名称。</param>
/// <param name="RotationX">沿 X 轴的欧拉角，单位为度。</param>
/// <param name="RotationY">沿 Y 轴的欧拉角，单位为度。</param>
/// <param name="RotationZ">沿 Z 轴的欧拉角，单位为度。</param>
public sealed record PoseBoneAdjustmentDocument(
    string BoneName,
    float RotationX,
    float RotationY,
    float RotationZ);

/// <summary>
/// 冻结演出姿态中的单个骨骼四元数指令。
/// </summary>
/// <param name="BoneName">骨骼名称。</param>
/// <param name="QuaternionX">四元数 X 分量。</param>
/// <param name="QuaternionY">四元数 Y 分量。</param>
/// <param name="QuaternionZ">四元数 Z 分量。</param>
/// <param name="QuaternionW">四元数 W 分量。</param>
public sealed record PoseBoneRotationDocument(
    string BoneName,
    float QuaternionX,
    float QuaternionY,
    float QuaternionZ,
    float QuaternionW);

/// <summary>
/// 冻结演出姿态中的单个 Blendshape 权重指令。
/// </summary>
/// <param name="ShapeName">Blendshape 名称。</param>
/// <param name="Weight">最终权重值，范围应由宿主限制在 0 到 1。</param>
public sealed record PoseBlendshapeWeightDocument(
    string ShapeName,
    float Weight);
