/*
 * Abstract, serializable base classes for data objects. BaseDto carries the common key, company,
 * modifier and active-flag columns, and its audit properties are virtual so derived DTOs can
 * override them and their Display and ModelLang labels.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace VELVOLIO.AlviRia
{
    [Serializable]
    public abstract class BaseInfo {}
    [Serializable]
    public abstract class BaseDto
    {
        //系統唯一碼(一般為自動產生的流水號) 
        [Display(Name = "Id")]
        public int ID { get; set; }
        //修改日期
        [ModelLang("BaseDto"), Display(Name = "Modify Time")]
        public virtual DateTime? MOD_UTC { get; set; }
        //公司別代號
        [ModelLang("BaseDto"), Display(Name = "CompanyNo")]
        public virtual string COMP_NO { get; set; }
        //修改部門代碼
        [ModelLang("BaseDto"), Display(Name = "Modify DeptNo")]
        public virtual string MOD_DEPT { get; set; }
        //修改者代碼
        [ModelLang("BaseDto"), Display(Name = "Modify User No")]
        public virtual string MOD_USER { get; set; }

        public string IDNO { get; set; }

        public int? CHANGE_NUM { get; set; }
        //有效(Y/N)
        [ModelLang("BaseDto"), Display(Name = "Active (Y/N)", Description = "")]
        public virtual string ACTIVEYN { get; set; }

        /// <summary>
        /// Returns a new GUID in the "N" format: 32 hex digits with no hyphens or braces.
        /// </summary>
        public static string CreateGuid()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
