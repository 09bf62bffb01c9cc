using System;
using SqlSugar;

namespace QUANONEX.Scanner.Database
{
    /// <summary>
    /// 文件信息
    /// </summary>
    [SugarTable("tb_file_info")]
    public class tb_file_info
    {

        /// <summary>
        /// Zero marks a row not yet inserted; the identity column assigns the real id on insert.
        /// </summary>
        public tb_file_info()
        {
            this.fi_id = 0;
        }
        /// <summary>
        /// 文件表主表
        /// </summary>
        [SugarColumn(IsPrimaryKey = true, IsIdentity = true)]
        public int fi_id { get; set; }

        /// <summary>
        /// 文件标识
        /// </summary>
        public long? fi_SN { get; set; }

        /// <summary>
        /// Stored as given; this model applies no range or meaning to these integer codes.
        /// </summary>
        public int? fi_schema { get; set; }

        public int? fi_side { get; set; }

        public int? fi_paper_size { get; set; }

        /// <summary>
        /// Both names are kept as given; the model does not derive one from the other or check they
        /// match.
        /// </summary>
        public string fi_name { get; set; }

        public string fi_full_name { get; set; }

        public string fi_ext { get; set; }

        /// <summary>
        /// File size as a nullable long, so a row can be saved before the size is known.
        /// </summary>
        public long? fi_size { get; set; }

        /// <summary>
        /// 文件上传标识 0 未上传 1已上传 2上传异常
        /// </summary>
        public int? fi_upload_flag { get; set; }

        /// <summary>
        /// Timestamps are nullable and not filled in by this model; callers set them.
        /// </summary>
        public DateTime? fi_createTime { get; set; }

        public DateTime? fi_updateTime { get; set; }

        /// <summary>
        /// 用户id
        /// </summary>
        public string fi_accountId { get; set; }

        /// <summary>
        /// 考试id
        /// </summary>
        public string fi_examId { get; set; }

        /// <summary>
        /// 考卷id
        /// </summary>
        public string fi_examPaperId { get; set; }

        /// <summary>
        /// 压缩包主键id
        /// </summary>
        public int? fi_zipId { get; set; }

        /// <summary>
        /// 批次sequence
        /// </summary>
        public string fi_batchSeq { get; set; }

        /// <summary>
        /// 是否为测试的试卷 0:正式 1:测试
        /// </summary>
        public int? fi_isTest { get; set; }

        /// <summary>
        /// 秘钥
        /// </summary>
        public string fi_token { get; set; }

        public string fi_server_url { get; set; }

        /// <summary>
        /// 试卷文件 添加了科目码
        /// </summary>
        public string fi_subjectCode { get; set; }
    }

}
