using System;
using System.Collections.Generic;
using com.bravoza.pro.api.impl;

namespace com.bravoza.pro.api
{
    /// <summary>
    /// A <see cref="ProcedureCall"/> is a procedure call within BRAVOZA including its arguments. 
    /// A <see cref="ProcedureCall"/> can be sent for execution to a <see cref="Job"/> and
    /// can also be received as a callback from running <see cref="Job"/>.
    /// </summary>
    public class ProcedureCall
    {
        String procedureName;
        List<Identifier> procedureArguments = new List<Identifier>();

        /// <summary>
        /// Creates a new <see cref="ProcedureCall"/> with given procedure name and arguments.
        /// </summary>
        /// <param name="procedureName">the name of the procedure to call in BRAVOZA</param>
        /// <param name="procedureArguments">the arguments to use for the procedure</param>
        public ProcedureCall(String procedureName, params Identifier[] procedureArguments)
        {
            this.procedureName = procedureName;
            // The params array is copied into a list, so later changes to the caller's array do
            // not affect this call.
            this.procedureArguments.AddRange(procedureArguments);
            // Checked after copying so the exception names the whole call; a null array itself
            // would fail in AddRange first.
            if (this.procedureArguments.Contains(null))
            {
                throw new ArgumentException("One or more null procedure arguments were provided");
            }
            // Runs after fields are set, so it validates the finished object.
            NullAndEmptyValidator.validate(this);
        }

        /// <summary>
        /// Returns the name of the procedure that this procedure call points to.
        /// </summary>
        public String ProcedureName
        {
            get { return procedureName; }
        }

        /// <summary>
        /// Returns a list of arguments to this procedure.
        /// </summary>
        public List<Identifier> ProcedureArguments
        {
            get { return procedureArguments; }
        }

        /// <summary>
        /// Returns a string representation of a <see cref="ProcedureCall"/>
        /// </summary>
        /// <returns>a string representation of a <see cref="ProcedureCall"/></returns>
        public override string ToString()
        {
            return "ProcedureConfig{" +
                "procedureName='" + procedureName + '\'' +
                ", procedureArguments=" + ToStringHelper.Join(", ", procedureArguments) +
                '}';
        }
    }
}
